/*
 * Turns raw m/z values into calibrated ones with a polynomial read from a MassLynx header file.
 * FromHeaderFile scans the header for the first '$$ Cal Function N:' line of the requested
 * function and splits its comma list into coefficients plus a trailing type, which the private
 * constructor stores. Calibrate then evaluates the polynomial on the m/z. When the type is T1 it
 * evaluates on the square root instead and squares the result.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Linq;

namespace DalroVoService
{
	using SyreVik;

	using System.Collections.Generic;

	public class MassLynxMzCalibration : IMassLynxMzCalibration
	{
		private const string parameterListMatch = "parameterListMatch";
		private const string typeT0 = "T0";
		private const string typeT1 = "T1";
		private const int minimumNumberOfCalibrationParameters = 3;

		private readonly bool applyCalibrationToSquareRootOfMass;
		private readonly double[] coefficients;

		/// <summary>
		/// Coefficients {0, 1} with type T0 give 0 + 1·mz, so Calibrate returns its input
		/// unchanged.
		/// </summary>
		public static IMassLynxMzCalibration NoCalibration()
		{
			return new MassLynxMzCalibration(new[] { 0d, 1d }, false);
		}

		public static MassLynxMzCalibration FromHeaderFile(IRawFolder rawFolder, int functionNumber)
		{
			using (var headerFileStream = rawFolder.OpenHeaderFile())
			using (var headerFile = new StreamReader(headerFileStream))
			{
				return MassLynxMzCalibration.FromHeaderFile(headerFile, functionNumber);
			}
		}

		public static MassLynxMzCalibration FromHeaderFile(TextReader headerFile, int functionNumber)
		{
			// The capture runs up to the next '$'; the ': ' right after the number stops function
			// 1 from matching a 'Cal Function 10:' line.
			var regex = new Regex(string.Format(CultureInfo.InvariantCulture,
				@"^\$\$ Cal Function {0}: (?<{1}>[^$]*)",
				functionNumber, parameterListMatch), RegexOptions.Compiled | RegexOptions.IgnoreCase);

			var shouldSquareRootMass = false;
			double[] coefficients = null;
			// Reading stops at the first matching line; if the reader runs out first, coefficients
			// stays null and the method throws.
			while (coefficients == null)
			{
				var line = headerFile.ReadLine();
				if (line == null)
				{
					break;
				}

				var match = regex.Match(line);
				if (!match.Success)
				{
					continue;
				}

				// Example: '1.5,2,T0' gives parameters {'1.5','2','T0'}, coefficients {1.5, 2} and
				// no square root.
				var parameters = ExtractParameters(match.Groups[parameterListMatch].Value);
				coefficients = ParseCoefficients(parameters);
				shouldSquareRootMass = ShouldSquareRootBeUsed(parameters);
			}

			if (coefficients == null)
			{
				throw new MassLynxMzCalibrationException("No calibration parameters found for this function");
			}

			return new MassLynxMzCalibration(coefficients, shouldSquareRootMass);
		}

		private MassLynxMzCalibration(double[] coefficients, bool applyCalibrationToSquareRootOfMass)
		{
			this.coefficients = coefficients;
			this.applyCalibrationToSquareRootOfMass = applyCalibrationToSquareRootOfMass;
		}

		private static bool ShouldSquareRootBeUsed(IEnumerable<string> parameters)
		{
			var type = parameters.Last();
			if (StringComparer.OrdinalIgnoreCase.Equals(type, typeT0))
			{
				return false;
			}

			if (StringComparer.OrdinalIgnoreCase.Equals(type, typeT1))
			{
				return true;
			}

			throw new MassLynxMzCalibrationException("No calibration type found for this function");
		}

		private static double[] ParseCoefficients(ICollection<string> parameters)
		{
			try
			{
				return parameters.Take(parameters.Count - 1)
					.Select(coefficient => double.Parse(coefficient, CultureInfo.InvariantCulture))
					.ToArray();
			}
			catch (OverflowException oex)
			{
				throw new MassLynxMzCalibrationException("A calibration parameter for this function is too large", oex);
			}
			catch (FormatException fex)
			{
				throw new MassLynxMzCalibrationException(
					"A calibration parameter for this function is incorrectly formated", fex);
			}
		}

		private static string[] ExtractParameters(string parameterListText)
		{
			var parameters = parameterListText.Split(new[] { ',' });
			// At least three fields are needed: two or more coefficients followed by the type.
			if (parameters.Length < minimumNumberOfCalibrationParameters)
			{
				throw new MassLynxMzCalibrationException("Too few calibration parameters were found for this function");
			}
			return parameters;
		}

		public double Calibrate(double uncalibratedMz)
		{
			// Example with T1 and coefficients {0, 1, 0.01}: 100 becomes 10, then 0 + 10 + 1 = 11,
			// and 11 squared gives 121.
			var mz = this.applyCalibrationToSquareRootOfMass
						  ? Math.Sqrt(uncalibratedMz)
						  : uncalibratedMz;
			var calibrated = Enumerable.Range(0, this.coefficients.Length).Sum(
				power => Math.Pow(mz, power) * this.coefficients[power]);

			return this.applyCalibrationToSquareRootOfMass ? (calibrated * calibrated) : calibrated;
		}
	}
}
