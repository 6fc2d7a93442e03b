/*
 * Builds a strip of buttons that act on the rows selected in the given grid. Each row becomes a
 * file path, which is handed to IOHandling to open or to copy to the clipboard. SetupButtons lays
 * out two columns through CreateLabel and CreateButton, which share a running offset passed by
 * reference. Each click calls GetSelectedRows again, so the buttons act on the grid's selection at
 * the moment of the click.
 */
using RalvaBex.Handlers;
using RalvaBex.Properties;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;


namespace RalvaBex.Panels.PanelHelperClasses
{
	class BrowseButtonRow : Control
	{
		private Label OpenHeaderLabel;
		private Button OpenFolder;
		private Button OpenInGarteniaSoft;
		private Button OpenDB;
		private Button OpenCalcDB;

		private Label CopyLabel;
		private Button CopyDB;
		private Button CopyCalcDB;
		private Button CopyBoth;
		private readonly DataGridView Grid;

		private readonly Color TextColour = Color.Black;
		private readonly Color BackgroundColour = Color.LightGray;
		private readonly Color LabelTextColour = Color.White;

		public BrowseButtonRow(DataGridView grid)
		{
			Grid = grid;
			SetupButtons();
			Width = 340;
		}

		private void SetupButtons()
		{
			// This is the ref argument, so it becomes each control's Top and grows by 20 per
			// control, stacking them downward; top becomes their Left, putting this column at
			// x=10.
			int left = 0;
			int top = 10;

			OpenHeaderLabel = CreateLabel(ref left, top, "Open Database");
			OpenInGarteniaSoft = CreateButton(ref left, top,"In GarteniaSoft", () => IOHandling.OpenInIviumsoft(GetSelectedRows()));
			// With no row selected, FirstOrDefault passes null.
			OpenFolder		= CreateButton(ref left, top,"In Folder",	 () => IOHandling.OpenInExplorer(GetSelectedRows().FirstOrDefault()));
			OpenDB        	= CreateButton(ref left, top,"Measurement",	 () =>
			{
				foreach(string row in GetSelectedRows())
				{
					IOHandling.OpenDB(row);
				}
			});
			OpenCalcDB		= CreateButton(ref left, top,"Calc",			 () =>
			{
				foreach(string row in GetSelectedRows())
				{
					// The calc path comes from replacing text in the measurement path, so
					// "a.idf.sqlite" becomes "a.calc.sqlite"; a path without ".idf.sqlite" stays
					// unchanged.
					IOHandling.OpenDB(row.Replace(".idf.sqlite", ".calc.sqlite"));
				}
			});
			// After one label and four buttons, left is 100, so the height fits the first column
			// only.
			Height = left;

			left = 0;
			// The second column sits at x=100 and starts again at y=0.
			top = 100;

			CopyLabel		= CreateLabel	 (ref left, top, "Copy Database");
			CopyDB			= CreateButton	 (ref left, top, "Measurement DB", () => IOHandling.AddFileToClipboard(GetSelectedRows()));
			CopyCalcDB		= CreateButton	 (ref left, top, "Calc DB",		 () => IOHandling.AddFileToClipboard(GetSelectedRows().Select(x => x.Replace(".idf.sqlite", ".calc.sqlite")).ToList()));
			CopyBoth 		= CreateButton	 (ref left, top, "Both",			 () =>
			{
				// Measurement paths come first, followed by their calc paths, each group in
				// selection order.
				var both = GetSelectedRows();
				both.AddRange(GetSelectedRows().Select(x => x.Replace(".idf.sqlite", ".calc.sqlite")).ToList());
				IOHandling.AddFileToClipboard(both);
			});
		}

		private List<string> GetSelectedRows()
		{
			var rows = new List<string>();
			foreach(DataGridViewRow row in Grid.SelectedRows)
			{
				// The first cell's text is appended straight to MeasurementPath with no separator
				// inserted; the order follows Grid.SelectedRows.
				rows.Add(Settings.Default.MeasurementPath + (string) row.Cells[0].Value);
			}
			return rows;
		}

		private Button CreateButton(ref int top, int left, string text, Action func)
		{
			var button = new Button
			{
				Parent = this,
				Width = 80,
				Height = 20,
				Top = top,
				Left = left,
				Text = text,
				BackColor = BackgroundColour,
				ForeColor = TextColour
			};

			button.Click += (s, e) => func();

			// Moves the caller's offset past this 20-pixel control.
			top += 20;
			return button;
		}
		
		private Label CreateLabel(ref int top, int left, string text)
		{
			var button = new Label
			{
				Parent = this,
				Width = 80,
				Height = 20,
				Text = text,
				Top = top,
				Left = left,
				Font = new Font("Arial Black", 11),
				TextAlign = ContentAlignment.MiddleCenter,
				ForeColor = LabelTextColour
				
			};

			top += 20;
			return button;
		}
	}
}
