// Stand-in for a DockPanelSuite theme package: DockPanelSuite 3.1.1 ships none that can be set
// (a DockPanel refuses to show content without one) and the theme packages are not served. This
// theme takes the library's own default factories, so panes have no tab strip or caption: give
// each panel its own pane. The auto-hide strip is kept hidden: it covers the whole dock panel,
// and under Mono the region that should leave the docked windows visible is not applied.
using System;
using System.Linq;
using System.Reflection;

namespace WeifenLuo.WinFormsUI.Docking
{
    public class PlainTheme : ThemeBase
    {
        public PlainTheme()
        {
            var defaultTheme = (ThemeBase)Activator.CreateInstance(
                typeof(ThemeBase).Assembly.GetType("WeifenLuo.WinFormsUI.Docking.DefaultTheme"), true);
            foreach (var property in typeof(DockPanelExtender).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                         .Where(p => p.CanWrite && p.Name.EndsWith("Factory")))
            {
                property.SetValue(Extender, property.GetValue(defaultTheme.Extender));
            }
            Extender.AutoHideStripFactory = new HiddenAutoHideStripFactory(defaultTheme.Extender.AutoHideStripFactory);
        }

        private class HiddenAutoHideStripFactory : DockPanelExtender.IAutoHideStripFactory
        {
            private readonly DockPanelExtender.IAutoHideStripFactory factory;

            public HiddenAutoHideStripFactory(DockPanelExtender.IAutoHideStripFactory factory)
            {
                this.factory = factory;
            }

            public AutoHideStripBase CreateAutoHideStrip(DockPanel panel)
            {
                var strip = factory.CreateAutoHideStrip(panel);
                strip.Visible = false;
                strip.VisibleChanged += (s, e) => strip.Visible = false;
                return strip;
            }
        }
    }
}
