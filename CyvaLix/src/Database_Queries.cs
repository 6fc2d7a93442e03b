/*
 * Reads measurement points from a per-database SQLite connection and fits polynomials to them, all
 * inside the shared static Database class. Each public GetData method follows the same path: it
 * optionally checks for a reduced point set, asks QueryBuilder for SQL (which also yields the xyz
 * text), then hands that SQL to one of the QueryXYZ readers, which fill point, point-id or
 * cycle-index arrays and apply any transform list. The polynomial methods fit Y and Z each against
 * X with QR regression, evaluate the fitted curves at every X and compute goodness-of-fit values
 * from those evaluated points.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Data.SQLite;
using MathNet.Numerics;
using MathNet.Numerics.Statistics;
using CyvaLix.DataTransform.Interfaces;
using CyvaLix.DataTransform;


namespace CyvaLix
{
	public static partial class Database
	{
		/// <summary>
		/// Returns the points as a new array sized by the reader, so the caller needs no buffer,
		/// unlike GetDataXYZ2. The Column array passed on lets ApplyTransforms know which axis each
		/// coordinate came from.
		/// </summary>
		public static bool GetDataXYZ2New(int dbHash, int measurementId, int channelno, Column x, Column y, Column z, DataPart dPart, int dSelect, int dCycle, out GarteniaPoint[] pointlist, out int recordcount, out string xyz, bool reducedSet, IDataTransformList transformList = null)
		{
			logger.ConditionalTrace("> GetDataXYZ {0} {1} {2} {3} {4} {5}", x, y, z, dPart, dSelect, dCycle);
			
			// The && short-circuits, so the point_small lookup only runs against the database when
			// the caller asked for a reduced set. Its result is QueryBuilder's last argument.
			var pointSmallExists = reducedSet && HasReducedData(GetConnection (dbHash), measurementId);
			
			string query = QueryBuilder (dbHash, measurementId, channelno, x, y, z, dPart, dSelect, dCycle, false, out xyz, pointSmallExists);
			bool result = QueryXYZNew (dbHash, query, out pointlist, out recordcount, transformList, new Column[] { x, y, z });	
			
			logger.ConditionalTrace("< GetDataXYZ {0} l={1}", result.ToString());
			
			return result;
		}
		
		/// <summary>
		/// The caller owns pointlist and states its capacity in arraySize. Both are forwarded to
		/// QueryXYZ, which fills the buffer in place instead of allocating a result.
		/// </summary>
		public static bool GetDataXYZ2(int dbHash, int measurementId, int channelno, Column x, Column y, Column z, DataPart dPart, int dSelect, int dCycle, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 9), In, Out] GarteniaPoint[] pointlist, int arraySize, out int recordcount, out string xyz, bool reducedSet, IDataTransformList transformList = null)
		{
			logger.ConditionalTrace("> GetDataXYZ {0} {1} {2} {3} {4} {5}", x, y, z, dPart, dSelect, dCycle);

			var pointSmallExists = reducedSet && HasReducedData(GetConnection (dbHash), measurementId);
			
			string query = QueryBuilder(dbHash, measurementId, channelno, x, y, z, dPart, dSelect, dCycle, false, out xyz, pointSmallExists);
			bool result = QueryXYZ(dbHash, query, pointlist, arraySize, out recordcount, transformList, new Column[] { x, y, z });	
			
			logger.ConditionalTrace("< GetDataXYZ {0} l={1}", result.ToString(), arraySize);
			
			return result;
		}
		
		/// <summary>
		/// Also returns one CycleIndices per point, in the same order. RequiresTable("pointfra", x,
		/// y, z) sets the flag that tells QueryXYZC whether the query carries an eleventh column
		/// with the point id.
		/// </summary>
		public static bool GetDataXYZC(int dbHash, int measurementId, int channelno, Column x, Column y, Column z, DataPart dPart, int dSelect, int dCycle, out GarteniaPoint[] pointlist, out CycleIndices[] cycleIndex, out int recordcount, out string xyz, bool reducedSet, IDataTransformList transformList = null)
		{
			logger.ConditionalTrace("> GetDataXYZ {0} {1} {2} {3} {4} {5}", x, y, z, dPart, dSelect, dCycle);

			var pointSmallExists = reducedSet && HasReducedData(GetConnection (dbHash), measurementId);
			
			string query = QueryBuilder(dbHash, measurementId, channelno, x, y, z, dPart, dSelect, dCycle, false, out xyz, pointSmallExists);
			bool result = QueryXYZC(dbHash, query, out pointlist, out cycleIndex, out recordcount, transformList, new Column[] { x, y, z }, RequiresTable("pointfra", x, y, z));	
			
			logger.ConditionalTrace("< GetDataXYZ {0} l={1}", result.ToString());
			
			return result;
		}
		
		
		/// <summary>
		/// Expects each result row to hold X, Y and Z in columns 0 to 2 and seven integer cycle
		/// fields in columns 3 to 9, plus a point id in column 10 when pointIDExtension is set.
		/// Returns true with empty arrays and a length of 0 for an empty SQL string or a null
		/// connection.
		/// </summary>
		static bool QueryXYZC(int DbHash, string sql, out GarteniaPoint[] pointlist, out CycleIndices[] cycleIndex, out int length, IDataTransformList transformList = null, Column[] columns = null, bool pointIDExtension = false)
		{
			logger.ConditionalTrace("> QueryXYZ");
			logger.ConditionalDebug(sql);
			
			var indexlist = new List<CycleIndices>();
			var localpointlist = new List<GarteniaPoint>();
			// Both outputs start as empty arrays, so callers get empty arrays rather than null
			// when nothing is read or an exception is caught.
			cycleIndex = new CycleIndices[0];
			pointlist = new GarteniaPoint[0];
			
			bool result = true;
			length = 0;
			if(sql.Length > 0)
			{
				try
				{
					var conn = GetConnection(DbHash);
					if(conn != null)
					{
						string tempCount;
						// Counts the rows first by wrapping the query as a subquery. The text
						// result is parsed, and a parse failure is caught below like any other
						// error.
						ExecuteScalar(DbHash, "SELECT COUNT(*) FROM (" + sql + ")", out tempCount);
						var count = Int32.Parse(tempCount);
						
						// Caps the result at 5,000,000 rows by keeping the last ones. LIMIT -1
						// means no limit in SQLite, so only the OFFSET trims. Example: 5,200,000
						// rows gives OFFSET 200,000, which skips the first 200,000 rows and
						// returns the remaining 5,000,000.
						if(count > 5000000)
						{
							sql = string.Format("SELECT * FROM ({0}) LIMIT -1 OFFSET {1}", sql, count - 5000000);
							logger.ConditionalTrace(string.Format("> QueryXYZ exceeding max points {0}", count));
						}
						
						using (var command = new SQLiteCommand(sql, conn))
						{
							using (SQLiteDataReader reader = command.ExecuteReader())
							{
								while (reader.Read())
								{
									var pointvar = new GarteniaPoint{
										X = reader.GetDouble(0),
										Y = reader.GetDouble(1),
										Z = reader.GetDouble(2)};
									// Transforms are applied per point before storing. The cycle
									// indices below are read raw from the same row, so the two
									// lists stay index-aligned.
									localpointlist.Add(ApplyTransforms(pointvar, transformList, columns));
									
									indexlist.Add(
										new CycleIndices{
											Cycle = reader.GetInt32(3),
											Level = reader.GetInt32(4),
											ChargeCycle = reader.GetInt32(5),
											SequenceIndex = reader.GetInt32(6),
											SequenceDepth = reader.GetInt32(7),
											MuxChannel = reader.GetInt32(8),
											WexChannel = reader.GetInt32(9),
											PointID = pointIDExtension ? reader.GetInt32(10) : 0
										});
									
									
									// length counts rows as they are read. If an exception hits
									// mid-read, length keeps that partial count while both outputs
									// remain the empty arrays set at the start.
									length++;
								}
								reader.Close();
							}
						}
					}
					// The arrays are only published after the whole reader loop has finished.
					pointlist = localpointlist.ToArray();
					cycleIndex = indexlist.ToArray();
				}
				catch (Exception e)
				{
					result = false;
					// Any failure, from the count, the parse or the reader, is logged as fatal and
					// reported only through the false result.
					logger.Fatal(e, "Exception in QueryXYZ");
				}
			}
			
			logger.ConditionalTrace("< QueryXYZ {0} {1}", result.ToString(), length);
			return result;
		}
		
		/// <summary>
		/// True only when the point_small table exists and holds at least one row for this
		/// measurement. LIMIT 1 keeps the check to a single row, and HasRows is all that is
		/// inspected.
		/// </summary>
		static bool HasReducedData(SQLiteConnection conn, int measurementId)
		{
			var exists = ExistsTable("point_small", conn);
			
			if (exists)
			{
				// measurementId is an int, so formatting it into the SQL can only insert digits
				// and an optional minus sign.
				string sql = string.Format("SELECT * FROM point_small WHERE measurement_id = {0} LIMIT 1", measurementId);
							
				using (var command = new SQLiteCommand(sql, conn))
				{
					using (SQLiteDataReader reader = command.ExecuteReader())
					{
						exists = reader.HasRows;
						reader.Close();
					}
				}
			}
			
			return exists;
		}
		
		
		/// <summary>
		/// Point-id variant that always uses channel 0, never asks for the reduced set and applies
		/// no transforms, passing null for both the transform list and the columns.
		/// </summary>
		public static bool GetDataXYZINew(int dbHash, int measurementId, Column x, Column y, Column z, DataPart dPart, int dSelect, int dCycle, out GarteniaPoint[] pointlist, out int[] unmanagedArrayPointIDs, out int recordcount, out string xyz)
		{
			logger.ConditionalTrace("> GetDataXYZI {0} {1} {2} {3} {4} {5}", x, y, z, dPart, dSelect, dCycle);
			
			string query = QueryBuilder(dbHash, measurementId, 0, x, y, z, dPart, dSelect, dCycle, true, out xyz, false);
			bool result = QueryXYZINew(dbHash, query, out pointlist, out unmanagedArrayPointIDs, out recordcount, null, null);
			
			logger.ConditionalTrace("< GetDataXYZI {0} l={1}", result.ToString());
			
			return result;
		}
		
		/// <summary>
		/// Buffer-filling counterpart of GetDataXYZINew. Both pointlist and unmanagedArrayPointIDs
		/// are caller-owned, and arraySize is their shared capacity, passed on to QueryXYZI.
		/// </summary>
		public static bool GetDataXYZI(int dbHash, int measurementId, Column x, Column y, Column z, DataPart dPart, int dSelect, int dCycle, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 9), In, Out] GarteniaPoint[] pointlist, int arraySize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 9), In, Out] int[] unmanagedArrayPointIDs, out int recordcount, out string xyz)
		{
			logger.ConditionalTrace("> GetDataXYZI {0} {1} {2} {3} {4} {5}", x, y, z, dPart, dSelect, dCycle);
			
			string query = QueryBuilder(dbHash, measurementId, 0, x, y, z, dPart, dSelect, dCycle, true, out xyz, false);
			bool result = QueryXYZI(dbHash, query, pointlist, arraySize, unmanagedArrayPointIDs, out recordcount, null, null);	
			
			logger.ConditionalTrace("< GetDataXYZI {0} l={1}", result.ToString(), arraySize);
			
			return result;
		}
		
		public static bool GetDataXYZID(int dbHash, int measurementId, Column x, Column y, Column z, DataPart dPart, int dSelect, int dCycle, out GarteniaPoint[] pointlist, out int[] unmanagedArrayPointIDs, out CycleIndices[] cycleIndex, out int recordcount, out string xyz)
		{
			logger.ConditionalTrace("> GetDataXYZI {0} {1} {2} {3} {4} {5}", x, y, z, dPart, dSelect, dCycle);
			
			string query = QueryBuilder(dbHash, measurementId, 0, x, y, z, dPart, dSelect, dCycle, true, out xyz, false);
			bool result = QueryXYZID(dbHash, query, out pointlist, out unmanagedArrayPointIDs, out cycleIndex, out recordcount, null, null);
			
			logger.ConditionalTrace("< GetDataXYZI {0} l={1}", result.ToString());
			
			return result;
		}
		
		/// <summary>
		/// Same as GetDataXYZINew but honours the channel, the reduced-set choice and the transform
		/// list.
		/// </summary>
		public static bool GetDataXYZI2New(int dbHash, int measurementId, int channelno, Column x, Column y, Column z, DataPart dPart, int dSelect, int dCycle, out GarteniaPoint[] pointlist, out int[] unmanagedArrayPointIDs, out int recordcount, out string xyz, bool reducedSet, IDataTransformList transformList = null)
		{
			logger.ConditionalTrace("> GetDataXYZI2 {0} {1} {2} {3} {4} {5}", x, y, z, dPart, dSelect, dCycle);
			
			var pointSmallExists = reducedSet && HasReducedData(GetConnection (dbHash), measurementId);
			
			string query = QueryBuilder(dbHash, measurementId, channelno, x, y, z, dPart, dSelect, dCycle, true, out xyz, pointSmallExists);
			bool result = QueryXYZINew(dbHash, query, out pointlist, out unmanagedArrayPointIDs, out recordcount, transformList, new Column[] { x, y, z });	
			
			logger.ConditionalTrace("< GetDataXYZI2 {0} l={1}", result.ToString());
			
			return result;
		}
		
		/// <summary>
		/// Buffer-filling form of GetDataXYZI2New. The caller sizes both arrays to arraySize.
		/// </summary>
		public static bool GetDataXYZI2(int dbHash, int measurementId, int channelno, Column x, Column y, Column z, DataPart dPart, int dSelect, int dCycle, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 9), In, Out] GarteniaPoint[] pointlist, int arraySize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 9), In, Out] int[] unmanagedArrayPointIDs, out int recordcount, out string xyz, bool reducedSet, IDataTransformList transformList = null)
		{
			logger.ConditionalTrace("> GetDataXYZI2 {0} {1} {2} {3} {4} {5}", x, y, z, dPart, dSelect, dCycle);
			
			var pointSmallExists = reducedSet && HasReducedData(GetConnection (dbHash), measurementId);
			
			string query = QueryBuilder(dbHash, measurementId, channelno, x, y, z, dPart, dSelect, dCycle, true, out xyz, pointSmallExists);
			bool result = QueryXYZI(dbHash, query, pointlist, arraySize, unmanagedArrayPointIDs, out recordcount, transformList, new Column[] { x, y, z });	
			
			logger.ConditionalTrace("< GetDataXYZI2 {0} l={1}", result.ToString(), arraySize);
			
			return result;
		}

		/// <summary>
		/// Fits Y(X) and Z(X) polynomials of the given order to the queried points. The caller must
		/// pass fittingParametersXY and fittingParametersXZ with room for at least order + 1
		/// coefficients, and dataAnalysis with room for every queried point, because results are
		/// copied into them in place.
		/// </summary>
		public static bool GetPolynomialOfXYZ(int dbHash, int measurementId, Column x, Column y, Column z, DataPart dPart, int dSelect, int dCycle, int order, int parameterSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 9), In, Out] double[] fittingParametersXY, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 9), In, Out] double[] fittingParametersXZ, out GarteniaPoint[] dataQuery, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 12), In, Out] GarteniaPoint[] dataAnalysis, out int countQuery, out int countAnalysis, out FitQuality fitQualityY, out FitQuality fitQualityZ)
		{
			logger.ConditionalTrace("> GetPolynomialOfXYZ {0} {1} {2} {3} {4} {5}", x, y, z, dPart, dSelect, dCycle);
			
			countAnalysis = 0;
			countQuery = 0;
			fitQualityY = new FitQuality();
			fitQualityZ = new FitQuality();
			dataQuery = new GarteniaPoint[0];
			
			bool result;
			try
			{
				string xyz;
				string queryY;
				
				// Plain query: channel 0, no reduced set, and no transforms on the read points.
				queryY = QueryBuilder(dbHash, measurementId, 0, x, y, z, dPart, dSelect, dCycle, false, out xyz, false);

				result = QueryXYZNew(dbHash, queryY, out dataQuery, out countQuery, null, null);
				
				// With no rows the method returns false at once, skipping the closing trace.
				if (countQuery > 0)
				{
					double[] queryX = new double[countQuery];
					double[] queryYarr = new double[countQuery];
					double[] queryZarr = new double[countQuery];
					for(int j = 0; j < countQuery; j++)
					{
						queryX[j] = dataQuery[j].X;
						queryYarr[j] = dataQuery[j].Y;
						queryZarr[j] = dataQuery[j].Z;
					}

					if (countQuery > 0)
					{
						// Fit.Polynomial returns order + 1 coefficients in ascending powers of X,
						// with the constant first. Each fit is solved with QR decomposition.
						var fittingY = Fit.Polynomial(queryX, queryYarr, order, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
						var fittingZ = Fit.Polynomial(queryX, queryZarr, order, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
						fittingY.CopyTo(fittingParametersXY, 0);
						fittingZ.CopyTo(fittingParametersXZ, 0);
						
						if (fittingY.Length != 0)
						{
							// Evaluates both fitted polynomials at each queried X. Example:
							// coefficients [1, 0.5, 2] at X = 3 give 1 + 0.5*3 + 2*9 = 20.5.
							for (int j=0; j<countQuery; j++)
							{
								dataAnalysis[j].X = dataQuery[j].X;
								var yy = fittingY[0];
								var yZ = fittingZ[0];
								var tempx = dataQuery[j].X;
								for (int i=1; i<fittingY.Length; i++)
								{
									var pow = Math.Pow(tempx, i);
									yy = yy + fittingY[i] * pow;
									yZ = yZ + fittingZ[i] * pow;
									
								}
								dataAnalysis[j].Y = yy;
								dataAnalysis[j].Z = yZ;
							}
							countAnalysis = countQuery;
						}
						
						// The evaluated Y and Z values are the modelled series, and the queried Y
						// and Z arrays are the observed series for the fit statistics.
						var xy = new double[countQuery];
						var xz = new double[countQuery];
						for(int j=0; j<countQuery; j++)
						{
							xy[j] = dataAnalysis[j].Y;
							xz[j] = dataAnalysis[j].Z;
						}
						fitQualityY.CoefficientOfDetermination = GoodnessOfFit.CoefficientOfDetermination(xy, queryYarr);
						fitQualityY.PopulationStandardError = GoodnessOfFit.PopulationStandardError(xy, queryYarr);
						fitQualityY.R = GoodnessOfFit.R(xy, queryYarr);
						fitQualityY.RSquared = GoodnessOfFit.RSquared(xy, queryYarr);
						
						fitQualityZ.CoefficientOfDetermination = GoodnessOfFit.CoefficientOfDetermination(xz, queryZarr);
						fitQualityZ.PopulationStandardError = GoodnessOfFit.PopulationStandardError(xz, queryZarr);
						fitQualityZ.R = GoodnessOfFit.R(xz, queryZarr);
						fitQualityZ.RSquared = GoodnessOfFit.RSquared(xz, queryZarr);
						
						// The thrown exception is caught immediately and has no effect on the
						// result.
						try
						{
							// Exception to reset x8x FPU & floating point precision
							throw new Exception("Ignore this please, resetting the FPU");
						}
						catch (Exception)
						{ }
					}
				}
				else
				{
					return false;
				}
			}
			catch (Exception e)
			{
				logger.Error(e, "Exception in GetPolynomialOfXYZ");
				result = false;
			}
			
			logger.ConditionalTrace("< GetPolynomialOfXYZ {0} l={1} fpY={2}", result.ToString(), fittingParametersXY.Length);
			
			return result;
		}

		/// <summary>
		/// Runs the same Y(X) and Z(X) fit as GetPolynomialOfXYZ on points already in memory and
		/// returns everything in one AnalysisData. The coefficient arrays it returns are allocated
		/// here with order + 1 entries, and dataAnalysis has one entry per input point.
		/// </summary>
		public static AnalysisData GetPolyonomialOfData(GarteniaPoint[] dataQuery, int order)
		{
			logger.ConditionalTrace("> GetPolynomialOfXYZ");

			int countQuery = dataQuery.Length;
			var fitQualityY = new FitQuality();
			var fitQualityZ = new FitQuality();
			
			// These are sized before fitting, so CopyTo below always has room for all order + 1
			// coefficients that Fit.Polynomial returns.
			var fittingY2 = new double[order + 1];
			var fittingZ2 = new double[order + 1];
			var dataAnalysis2 = new GarteniaPoint[countQuery];
			
			try
			{
				// An empty input returns a default AnalysisData with none of its fields set.
				if (countQuery > 0)
				{
					var queryXY = new double[countQuery];
					var queryYarr2 = new double[countQuery];
					var queryZarr2 = new double[countQuery];
					for(int j = 0; j < countQuery; j++)
					{
						queryXY[j] = dataQuery[j].X;
						queryYarr2[j] = dataQuery[j].Y;
						queryZarr2[j] = dataQuery[j].Z;
					}
					
					if (countQuery > 0)
					{
						var fittingYY = Fit.Polynomial(queryXY, queryYarr2, order, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
						var fittingYZ = Fit.Polynomial(queryXY, queryZarr2, order, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
						fittingYY.CopyTo(fittingY2, 0);
						fittingYZ.CopyTo(fittingZ2, 0);
						
						if (fittingYY.Length != 0)
						{
							// Evaluates each fitted curve at the input X as a sum of coefficient
							// times X to the power i.
							for (int j=0; j<countQuery; j++)
							{
								dataAnalysis2[j].X = dataQuery[j].X;
								var yy = fittingYY[0];
								var yZ = fittingYZ[0];
								var tempx = dataQuery[j].X;
								for (int i=1; i<fittingYY.Length; i++)
								{
									var pow = Math.Pow(tempx, i);
									yy = yy + fittingYY[i] * pow;
									yZ = yZ + fittingYZ[i] * pow;
									
								}
								dataAnalysis2[j].Y = yy;
								dataAnalysis2[j].Z = yZ;
							}
						}
						
						var xy = new double[countQuery];
						var xz = new double[countQuery];
						for(int j=0; j<countQuery; j++)
						{
							xy[j] = dataAnalysis2[j].Y;
							xz[j] = dataAnalysis2[j].Z;
						}
						// Besides the four statistics that GetPolynomialOfXYZ computes, this
						// method also fills StandardError for each axis.
						fitQualityY.CoefficientOfDetermination = GoodnessOfFit.CoefficientOfDetermination(xy, queryYarr2);
						fitQualityY.PopulationStandardError = GoodnessOfFit.PopulationStandardError(xy, queryYarr2);
						fitQualityY.R = GoodnessOfFit.R(xy, queryYarr2);
						fitQualityY.RSquared = GoodnessOfFit.RSquared(xy, queryYarr2);
						// The fitted coefficient count, order + 1, is passed as the degrees-of-freedom
						// argument, kept below the point count. Example: order 2 gives 3.
						fitQualityY.StandardError = GoodnessOfFit.StandardError(xy, queryYarr2, Math.Min(order + 1, countQuery - 1));
						
						fitQualityZ.CoefficientOfDetermination = GoodnessOfFit.CoefficientOfDetermination(xz, queryZarr2);
						fitQualityZ.PopulationStandardError = GoodnessOfFit.PopulationStandardError(xz, queryZarr2);
						fitQualityZ.R = GoodnessOfFit.R(xz, queryZarr2);
						fitQualityZ.RSquared = GoodnessOfFit.RSquared(xz, queryZarr2);
						fitQualityZ.StandardError = GoodnessOfFit.StandardError(xz, queryZarr2, Math.Min(order + 1, countQuery - 1));
						
						// Success is the only path that returns the filled result. Every other
						// path yields an empty AnalysisData.
						return new AnalysisData { fitQualityY = fitQualityY, fitQualityZ = fitQualityZ, fittingParametersXY = fittingY2, fittingParametersXZ = fittingZ2, dataAnalysis = dataAnalysis2 };
					}
				}
				else
				{
					return new AnalysisData();
				}
			}
			catch (Exception e)
			{
				// The error is logged and not rethrown, so the caller sees only an empty
				// AnalysisData and cannot tell a failed fit from empty input.
				logger.Error(e, "Exception in GetPolynomialOfXYZ");
			}
			
			logger.ConditionalTrace("< GetPolynomialOfXYZ {0} l={1} fpY={2}", fittingY2.Length);

			return new AnalysisData();

		}
	}
}
