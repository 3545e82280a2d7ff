/*
 * Static helpers that convert raw converter codes to voltages and back, temperatures to
 * thermocouple voltages and back, and three rosette gauge readings to principal strains and
 * angles. A pointer-offset helper and a lookup of the loaded OpenLayers.Base assembly version are
 * included too. The two code/voltage methods require a resolution of 1 to 32 bits and a strictly
 * increasing voltage range, and throw OlException through shared static OlError instances. The
 * temperature helpers work in Celsius around ThermocoupleTables and scale voltages by 1000 across
 * that call. The rosette methods work element by element over parallel arrays and keep no state.
 */
namespace OpenLayers.Base
{
	#region Using directives

	using System;
	using System.Reflection;
	using System.Resources;
	
	using OpenLayers.DeviceCollection;
	using Acquisition;

	#endregion


	public class Utility
	{

		/// <summary>
		/// Private, so no instance can be created; every member is static.
		/// </summary>
		private Utility()
		{
		}

		/// <summary>
		/// One shared error object per conversion direction; each throw first overwrites its Code,
		/// so callers always see the same instance.
		/// </summary>
		static OlError err = new OlError(ErrorCode.NoError);
		static OlError voltsErr = new OlError(ErrorCode.NoError);

		public static double RawValueToVolts(int code, Encoding encoding, double minVoltage, double maxVoltage, int resolution)
		{
			double voltage;

			if (resolution > 32 || resolution <= 0)
			{
				err.Code = ErrorCode.InvalidResolution;
				throw new OlException(err);
			}

			if (minVoltage >= maxVoltage)
			{
				err.Code = ErrorCode.InvalidRange;
				throw new OlException(err);
			}

			double range = maxVoltage - minVoltage;

			if (encoding == Encoding.Binary)
			{
				// The code is taken as a fraction of 2^resolution steps: for ±10 V at 12 bits,
				// code 2048 is 2048/4096 = 0.5 of the 20 V range, giving 0 V.
				double fractionOfRange = ((double)code) / (1L << resolution);
				voltage = (fractionOfRange * range) + minVoltage;
			}
			else  // binary offset
			{
				// The top bit picks the offset (clear gives 0 V, set gives minVoltage), and the
				// lower bits count steps of range/2^resolution. For ±10 V at 12 bits the step is
				// 20/4096 ≈ 0.00488 V, code 2048 gives -10 V and code 4095 gives -10 + 2047 ×
				// 0.00488 ≈ -0.005 V.
				long signMask = 1L << (resolution - 1);

				float fOffset = ((code & signMask) == 0 ? (float)0.0 : (float)minVoltage);
				code &= (int)(signMask - 1);
				double ranges = (range / signMask / 2);
				voltage = code * ranges + fOffset;
			}

			return voltage;
		}

		public static int VoltsToRawValue(double voltage, Encoding encoding, double minVoltage, double maxVoltage, int resolution)
		{
			int code;
			if (resolution > 32 || resolution <= 0)
			{
				voltsErr.Code = ErrorCode.InvalidResolution;
				throw new OlException(voltsErr);
			}
			if (minVoltage >= maxVoltage)
			{
				voltsErr.Code = ErrorCode.InvalidRange;
				throw new OlException(voltsErr);
			}
			double range = maxVoltage - minVoltage;
			double lsb = range / (1L << resolution);

			// Inputs are clamped to [minVoltage, maxVoltage − 1 lsb], so full scale maps to the
			// largest code, not one past it; for ±10 V at 12 bits, 10 V becomes 9.99512 V.
			if (voltage >= maxVoltage)
			{
				voltage = maxVoltage - lsb;
			}

			if (voltage < minVoltage)
			{
				voltage = minVoltage;
			}

			if (encoding == Encoding.Binary)
			{
				double partOfRange = (voltage - minVoltage) / range;
				// The cast truncates: 0 V on ±10 V at 12 bits gives 0.5 × 4096 = 2048, and the
				// clamped top value gives 4095.
				code = (int)((partOfRange) * (1L << resolution));
			}
			else  // binary offset
			{
				// Compute the amount of voltage per count
				double ranges = range / 2;

				// Compute the center point of the range
				double scaledMaxVoltage = (maxVoltage + minVoltage) / 2;

				// Get the percent of the range the voltage is between the center and max
				double Half = (voltage - scaledMaxVoltage) / ranges;

				// Compute the count
				code = (int)(Half * (1L << (resolution - 1)));

				// Keeps the low resolution bits, so negative counts become their two's-complement
				// pattern: -10 V on ±10 V at 12 bits gives Half = -1 and code -2048, which masks
				// to 2048, while +5 V gives 1024.
				code = (int)(code & ((1L << resolution) - 1));
			}
			return code;
		}

		public static void GetThermocoupleRange(ThermocoupleType type, ref double minValue, ref double maxValue, TemperatureUnit tempUnit)
		{
			// Limits are in degrees Celsius; a type not listed leaves the ref values as passed in,
			// and they are still converted below.
			switch(type)
			{
				case ThermocoupleType.B:
					minValue = 0.0;
					maxValue = 1820.0;
					break;
				case ThermocoupleType.E:
					minValue = -270.0;
					maxValue = 1000.0;
					break;
				case ThermocoupleType.J:
					minValue = -210.0;
					maxValue = 1200.0;
					break;
				case ThermocoupleType.K:
					minValue = -270.0;
					maxValue = 1372.0;
					break;
				case ThermocoupleType.N:
					minValue = -270.0;
					maxValue = 1300.0;
					break;
				case ThermocoupleType.R:
					minValue = -50.0;
					maxValue = 1768.1;
					break;
				case ThermocoupleType.S:
					minValue = -50.0;
					maxValue = 1768.1;
					break;
				case ThermocoupleType.T:
					minValue = -270.0;
					maxValue = 400.0;
					break;
			}
			// Type K in Fahrenheit turns -270..1372 into -454..2501.6; Kelvin adds 273.15 to both
			// ends.
			if (tempUnit == TemperatureUnit.Fahrenheit)
			{
				minValue = ((minValue * 9.0) / 5.0) + 32.0;
				maxValue = ((maxValue * 9.0) / 5.0) + 32.0;
			}
			else if (tempUnit == TemperatureUnit.Kelvin)
			{
				minValue = minValue + 273.15;
				maxValue = maxValue + 273.15;
			}
		}

		public static double ConvertTemperatureToVolts(ThermocoupleType thermocoupleType, TemperatureUnit tempUnit, double temperature)
		{
			// The table lookup takes Celsius, so other units are converted first; any unit other
			// than these two is used as is.
			if (tempUnit == TemperatureUnit.Fahrenheit)
			{
				temperature = ((temperature - 32) * 5) / 9;
			}
			else if (tempUnit == TemperatureUnit.Kelvin)
			{
				temperature = temperature - 273.15;
			}
			double voltage = ThermocoupleTables.TemperatureToVoltage(thermocoupleType, temperature);
			// The result is scaled by 1000, and ConvertVoltsToTemperature divides by 1000 before
			// its lookup, so both methods use the same voltage scale.
			return (voltage * 1000);
		}

		public static double ConvertVoltsToTemperature(ThermocoupleType thermocoupleType, TemperatureUnit tempUnit, double voltage)
		{
			double temperature = ThermocoupleTables.VoltageToTemperature(thermocoupleType, voltage / 1000);
			if (tempUnit == TemperatureUnit.Fahrenheit)
			{
				temperature = ((temperature * 9) / 5) + 32;
			}
			else if (tempUnit == TemperatureUnit.Kelvin)
			{
				temperature = temperature + 273.15;
			}
			return temperature;
		}

		public static void ComputeRectangularRosette(double[] strain1, double[] strain2, double[] strain3, out double[] minPrincipalStrain, out double[] maxPrinicipalStrain, out double[] minPrinicipalStrainAngle, out double[] maxPrinicipalStrainAngle)
		{
			// Output lengths come from strain1, and strain2 and strain3 are indexed up to that
			// length, so they must be at least as long.
			minPrincipalStrain = new double[strain1.Length];
			maxPrinicipalStrain = new double[strain1.Length];
			minPrinicipalStrainAngle = new double[strain1.Length];
			maxPrinicipalStrainAngle = new double[strain1.Length];

			for(int i=0; i<minPrincipalStrain.Length; i++)
			{
				// Compute max and min principal strains
				double radicandParA = strain1[i] + strain3[i];
				double radicandParB = Math.Pow((strain1[i] - strain3[i]), 2);
				double radicandParC = Math.Pow(((2 * strain2[i]) - strain1[i] - strain3[i]), 2);
				double radicand = Math.Sqrt(radicandParB + radicandParC);
				// The strains are half of strain1 + strain3, plus or minus half the root term. For
				// readings 100, 50, 0: A = 100 and the root is sqrt(10000 + 0) = 100, so max is
				// 100 and min is 0.
				maxPrinicipalStrain[i] = 0.5 * (radicandParA + radicand);
				minPrincipalStrain[i] = 0.5 * (radicandParA - radicand);

				// When strain1 equals strain3 the arctangent below would divide by zero. In that
				// case the angle is -45 or 45 degrees by the sign of strain2 − strain1, and if all
				// three are equal both angles are set to 99999.
				if((strain1[i] == strain3[i]) && (strain2[i] < strain1[i]))
				{
					maxPrinicipalStrainAngle[i] = -45.0;
					minPrinicipalStrainAngle[i] = maxPrinicipalStrainAngle[i] + 90;
					continue;
				}
				else if((strain1[i] == strain3[i]) && (strain2[i] > strain1[i]))
				{
					maxPrinicipalStrainAngle[i] = 45.0;
					minPrinicipalStrainAngle[i] = maxPrinicipalStrainAngle[i] + 90;
					continue;
				}
				else if((strain1[i] == strain3[i]) && (strain2[i] == strain1[i]))
				{
					maxPrinicipalStrainAngle[i] = minPrinicipalStrainAngle[i] = 99999;
					continue;
				}
				else
				{
					// Half the arctangent, in degrees, is the max-strain angle, and the min angle
					// is 90 degrees more; for 100, 50, 0 the ratio is 0/100, giving 0 and 90.
					maxPrinicipalStrainAngle[i] = 0.5 * Math.Atan( (2 * strain2[i] - strain1[i] - strain3[i]) / (strain1[i] - strain3[i]) );
					//Convert to degrees
					maxPrinicipalStrainAngle[i] = maxPrinicipalStrainAngle[i] * 180 / Math.PI;
					minPrinicipalStrainAngle[i] = maxPrinicipalStrainAngle[i] + 90;
				}
			}
		}

		public static void ComputeDeltaRosette(double[] strain1, double[] strain2, double[] strain3, out double[] minPrincipalStrain, out double[] maxPrinicipalStrain, out double[] minPrinicipalStrainAngle, out double[] maxPrinicipalStrainAngle)
		{
			minPrincipalStrain = new double[strain1.Length];
			maxPrinicipalStrain = new double[strain1.Length];
			minPrinicipalStrainAngle = new double[strain1.Length];
			maxPrinicipalStrainAngle = new double[strain1.Length];

			for(int i=0; i<minPrincipalStrain.Length; i++)
			{
				// Compute max and min principal strains
				double radicandParA = strain1[i] + strain2[i] + strain3[i];
				double radicandParB = Math.Pow((strain1[i] - strain2[i]), 2);
				double radicandParC = Math.Pow((strain2[i] - strain3[i]), 2);
				double radicandParD = Math.Pow((strain3[i] - strain1[i]), 2);
				double radicand = Math.Sqrt(2 * (radicandParB + radicandParC + radicandParD));
				// For readings 30, 0, 0: A = 30 and the root is sqrt(2 × (900 + 0 + 900)) = 60, so
				// max is 30 and min is -10.
				maxPrinicipalStrain[i] = (radicandParA + radicand) / 3;
				minPrincipalStrain[i] = (radicandParA - radicand) / 3;

				// These tests catch a zero denominator 2·strain1 − strain2 − strain3 in the
				// arctangent below. When all three readings are equal, the strict comparisons fail
				// in the first two tests and the third sets both angles to 99999.
				if((strain1[i] == (strain2[i] + strain3[i]) / 2) && (strain2[i] < strain1[i]))
				{
					maxPrinicipalStrainAngle[i] = -45.0;
					minPrinicipalStrainAngle[i] = maxPrinicipalStrainAngle[i] + 90;
					continue;
				}
				else if((strain1[i] == (strain2[i] + strain3[i]) / 2) && (strain2[i] > strain1[i]))
				{
					maxPrinicipalStrainAngle[i] = 45.0;
					minPrinicipalStrainAngle[i] = maxPrinicipalStrainAngle[i] + 90;
					continue;
				}
				else if((strain1[i] == strain3[i]) && (strain2[i] == strain1[i]))
				{
					maxPrinicipalStrainAngle[i] = minPrinicipalStrainAngle[i] = 99999;
					continue;
				}
				else
				{
					// For 30, 0, 0 the numerator is 0, so the max angle is 0 degrees and the min
					// is 90.
					maxPrinicipalStrainAngle[i] = 0.5 * Math.Atan(Math.Sqrt(3) * (strain2[i] - strain3[i]) / (2 * strain1[i] - strain2[i] - strain3[i]));
					//Convert to degrees
					maxPrinicipalStrainAngle[i] = maxPrinicipalStrainAngle[i] * 180 / Math.PI;
					minPrinicipalStrainAngle[i] = maxPrinicipalStrainAngle[i] + 90;
				}
			}
		}

		internal static IntPtr OffsetPointer(IntPtr ptr, int offset)
		{
			// Chooses 32- or 64-bit arithmetic by the process pointer size; any other size falls
			// back to the 32-bit form.
			switch(IntPtr.Size)
			{
				case 4:
					return new IntPtr((int)ptr + offset);
				case 8:
					return new IntPtr((long)ptr + offset);
			}
			return new IntPtr((int)ptr + offset);
		}
		public static Version AssemblyVersion
		{
			get
			{
				// Searches the assemblies loaded in the current application domain for a
				// case-sensitive name match, and returns null when none is loaded under that name.
				Assembly[] loadedAssemblies = System.Threading.Thread.GetDomain().GetAssemblies();
				for(int i = 0; i < loadedAssemblies.Length; i++)
				{
					if(String.Compare(loadedAssemblies[i].GetName().Name, "OpenLayers.Base") == 0)
					{
						return loadedAssemblies[i].GetName().Version;
					}
				}
				return null;
			}
		}
	}	
}
