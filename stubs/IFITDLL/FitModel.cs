// A stand-in for the native equivalent-circuit fit library: the fit model record, the circuit
// parser and the least squares fit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

namespace RalvaBex
{
    /// <summary>
    /// One parameter of a fit model with its start value, bounds and fixed flag.
    /// </summary>
    internal class FitModelParameter
    {
        public string Name { get; set; }
        public double Start { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public bool Fixed { get; set; }
        public string Unit => FitCircuit.Units[FitCircuit.Kinds.IndexOf(Name[0])];
    }

    /// <summary>
    /// The analysis_FitSettings.Data record: five zero padded text fields of 255 bytes (circuit,
    /// start values, minima, maxima, fixed flags; values ';'-separated) and then binary settings,
    /// which are kept as they are.
    /// </summary>
    internal class FitModel
    {
        private const int FieldSize = 255;
        internal string Circuit;
        internal List<FitModelParameter> Parameters = new List<FitModelParameter>();
        private readonly byte[] data;

        internal FitModel(byte[] data)
        {
            this.data = data ?? new byte[0];
            Circuit = Field(0);
            string[][] values = Enumerable.Range(1, 4).Select(i => Field(i).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
            for (int i = 0; i < values.Max(v => v.Length); i++)
            {
                Parameters.Add(new FitModelParameter
                {
                    Start = Value(values[0], i),
                    Min = Value(values[1], i),
                    Max = Value(values[2], i),
                    Fixed = Value(values[3], i) != 0,
                });
            }
        }

        private string Field(int i) => i * FieldSize < data.Length ? Encoding.ASCII.GetString(data, i * FieldSize, Math.Min(FieldSize, data.Length - i * FieldSize)).Split('\0')[0] : "";

        private static double Value(string[] values, int i) => i < values.Length ? double.Parse(values[i], CultureInfo.InvariantCulture) : 0;

        /// <summary>
        /// Names the parameters after the circuit's elements, in the stored order; elements
        /// beyond the stored values get the defaults of their kind.
        /// </summary>
        internal void Match(List<string> names)
        {
            for (int i = 0; i < names.Count; i++)
            {
                if (i == Parameters.Count)
                {
                    Parameters.Add(Default(names[i]));
                }
                Parameters[i].Name = names[i];
            }
            Parameters.RemoveRange(names.Count, Parameters.Count - names.Count);
        }

        internal static FitModelParameter Default(string name)
        {
            return name[0] == 'R'
                ? new FitModelParameter { Name = name, Start = 100, Min = 1E-4, Max = 1E13 }
                : new FitModelParameter { Name = name, Start = 1E-6, Min = 1E-13, Max = 10 };
        }

        internal byte[] ToData()
        {
            string Join(Func<FitModelParameter, double> value) => string.Join(";", Parameters.Select(p => value(p).ToString("R", CultureInfo.InvariantCulture)));
            string[] fields = { Circuit, Join(p => p.Start), Join(p => p.Min), Join(p => p.Max), Join(p => p.Fixed ? 1 : 0) };
            byte[] result = new byte[Math.Max(data.Length, fields.Length * FieldSize)];
            Array.Copy(data, result, data.Length);
            for (int i = 0; i < fields.Length; i++)
            {
                byte[] text = Encoding.ASCII.GetBytes(fields[i]);
                if (text.Length >= FieldSize)
                {
                    throw new ArgumentException($"Fit model field {i} is longer than {FieldSize - 1} characters");
                }
                Array.Clear(result, i * FieldSize, FieldSize);
                Array.Copy(text, 0, result, i * FieldSize, text.Length);
            }
            return result;
        }
    }

    /// <summary>
    /// An equivalent circuit such as "R1+C1*R2": '+' in series, '*' in parallel (binding
    /// tighter), brackets group. Elements are R (resistor), C (capacitor) and L (inductor) with a
    /// number; parameters are ordered by kind and then by number.
    /// </summary>
    internal class FitCircuit
    {
        internal const string Kinds = "RCL";
        internal static readonly string[] Units = { "Ohm", "F", "H" };
        private readonly string text;
        private int pos;
        private readonly Dictionary<string, int> index = new Dictionary<string, int>();
        private readonly Func<double[], double, Complex> impedance;
        internal List<string> Names { get; }

        internal FitCircuit(string circuit)
        {
            text = circuit.Replace(" ", "");
            impedance = Series();
            if (pos < text.Length)
            {
                throw new FormatException($"Unexpected '{text[pos]}' at position {pos + 1} of '{circuit}'");
            }
            Names = index.Keys.OrderBy(n => Kinds.IndexOf(n[0])).ThenBy(n => int.Parse(n.Substring(1))).ToList();
            for (int i = 0; i < Names.Count; i++)
            {
                index[Names[i]] = i;
            }
        }

        internal Complex Impedance(double[] parameters, double frequency) => impedance(parameters, 2 * Math.PI * frequency);

        private Func<double[], double, Complex> Series()
        {
            var parts = new List<Func<double[], double, Complex>> { Parallel() };
            while (Next('+'))
            {
                parts.Add(Parallel());
            }
            return (p, w) => parts.Aggregate(Complex.Zero, (z, part) => z + part(p, w));
        }

        private Func<double[], double, Complex> Parallel()
        {
            var parts = new List<Func<double[], double, Complex>> { Element() };
            while (Next('*'))
            {
                parts.Add(Element());
            }
            return (p, w) => parts.Count == 1 ? parts[0](p, w) : 1 / parts.Aggregate(Complex.Zero, (y, part) => y + 1 / part(p, w));
        }

        private Func<double[], double, Complex> Element()
        {
            if (Next('('))
            {
                var inner = Series();
                if (!Next(')'))
                {
                    throw new FormatException($"Missing ')' at position {pos + 1} of '{text}'");
                }
                return inner;
            }
            int start = pos;
            if (pos < text.Length && Kinds.IndexOf(text[pos]) >= 0)
            {
                pos++;
            }
            while (pos < text.Length && char.IsDigit(text[pos]))
            {
                pos++;
            }
            if (pos - start < 2 || Kinds.IndexOf(text[start]) < 0)
            {
                throw new FormatException($"Expected an element R, C or L with a number at position {start + 1} of '{text}'");
            }
            string name = text.Substring(start, pos - start);
            index[name] = 0;
            switch (name[0])
            {
                case 'R': return (p, w) => p[index[name]];
                case 'C': return (p, w) => 1 / (Complex.ImaginaryOne * w * p[index[name]]);
                default: return (p, w) => Complex.ImaginaryOne * w * p[index[name]];
            }
        }

        private bool Next(char c)
        {
            if (pos < text.Length && text[pos] == c)
            {
                pos++;
                return true;
            }
            return false;
        }
    }

    internal class FitOutcome
    {
        public double[] Values, ErrorsPercent;
        public double ChiSquare;
        public int Iterations;
    }

    internal static class CircuitFitter
    {
        /// <summary>
        /// Least squares fit of the circuit to the measured impedance, each point's real and
        /// imaginary residual divided by its modulus. Parameters are fitted as logarithms, so
        /// they stay positive and values of very different size are handled alike; Levenberg-
        /// Marquardt of MathNet.Numerics does the minimisation within the bounds.
        /// </summary>
        internal static FitOutcome Fit(FitCircuit circuit, List<FitModelParameter> parameters, double[] frequencies, Complex[] impedances)
        {
            int n = frequencies.Length;
            var observedX = Vector<double>.Build.Dense(2 * n, i => i);
            var observedY = Vector<double>.Build.Dense(2 * n, i => i < n ? impedances[i].Real / impedances[i].Magnitude : impedances[i - n].Imaginary / impedances[i - n].Magnitude);
            Vector<double> Model(Vector<double> q, Vector<double> x)
            {
                double[] p = q.Select(Math.Exp).ToArray();
                Complex[] z = frequencies.Select(f => circuit.Impedance(p, f)).ToArray();
                return Vector<double>.Build.Dense(2 * n, i => i < n ? z[i].Real / impedances[i].Magnitude : z[i - n].Imaginary / impedances[i - n].Magnitude);
            }

            double Log(double v) => Math.Log(Math.Max(v, double.Epsilon));
            var start = Vector<double>.Build.Dense(parameters.Select(p => Log(Math.Min(Math.Max(p.Start, p.Min), p.Max))).ToArray());
            var lower = Vector<double>.Build.Dense(parameters.Select(p => Log(p.Min)).ToArray());
            var upper = Vector<double>.Build.Dense(parameters.Select(p => Log(p.Max)).ToArray());
            var objective = ObjectiveFunction.NonlinearModel(Model, observedX, observedY);
            var result = new LevenbergMarquardtMinimizer(maximumIterations: 1000).FindMinimum(objective, start, lower, upper, null, parameters.Select(p => p.Fixed).ToList());

            var residuals = observedY - Model(result.MinimizingPoint, observedX);
            return new FitOutcome
            {
                Values = result.MinimizingPoint.Select(Math.Exp).ToArray(),
                // The error of a logarithm is the relative error of the value.
                ErrorsPercent = parameters.Select((p, i) => p.Fixed || result.StandardErrors == null ? 0 : 100 * result.StandardErrors[i]).ToArray(),
                ChiSquare = residuals.DotProduct(residuals),
                Iterations = result.Iterations,
            };
        }
    }
}
