using System;
using OpenLayers.Base;

namespace Acquisition
{
	/// <summary>
	/// Coefficients of a platinum RTD type.
	/// </summary>
	/// <remarks>
	/// R(T) = R0 (1 + A T + B T2 + C T3) (T is temperature in celsius)
	/// R(T) is RTD resistance at temperature T
	/// R0 is RTD resistance at 0 deg Celcius
	/// </remarks>
	internal struct RtdCoefficients
	{
		/// <summary>
		/// Evaluated with T in degrees Celsius. For Pt3850 at 100 C: 1000 * (1 + 0.39083 - 0.005775
		/// - 0.000004183), which is about 1385.05 ohms.
		/// </summary>
		internal RTDType Type;
		internal double NominalResistance;
		internal double LinearCoefficient;
		internal double QuadraticCoefficient;
		internal double CubicCoefficient;
		internal RtdCoefficients (RTDType type, double nominalResistance, double linearCoefficient, double quadraticCoefficient, double cubicCoefficient)
		{
			Type = type;
			NominalResistance = nominalResistance;
			LinearCoefficient = linearCoefficient;
			QuadraticCoefficient = quadraticCoefficient;
			CubicCoefficient = cubicCoefficient;
		}
	};

	/// <summary>
	/// Holds the coefficients for the supported RTD types.
	/// </summary>
	internal class RtdTable
	{
		internal RtdTable()
		{
		}

		//supported RTD types
		internal static RtdCoefficients[] Entries =
		{
			new RtdCoefficients(RTDType.Pt3750, 1000.0, 0.00381, -6.02e-07, -6e-12),
			new RtdCoefficients(RTDType.Pt3850, 1000.0, 0.0039083, -5.775e-07, -4.183e-12),
			new RtdCoefficients(RTDType.Pt3911, 100.0, 0.0039692, -5.8495e-07, -4.233e-12),
			new RtdCoefficients(RTDType.Pt3916, 100.0, 0.0039739, -5.87e-07, -4.4e-12),
			new RtdCoefficients(RTDType.Pt3920, 98.129, 0.0039787, -5.869e-07, -4.167e-12),
			new RtdCoefficients(RTDType.Pt3928, 100.0, 0.0039888, -5.915e-07, -3.85e-12)
		};

		//Returns the coefficients of the given RTD type,
		//or those of the first entry if the type is not listed.
		internal static RtdCoefficients FindCoefficients(RTDType rtdType)
		{
			// The first entry with a matching type is returned, so the table order decides between
			// duplicates.
			for (int y = 0; y < Entries.Length; y++)
			{
				if (Entries[y].Type == rtdType)
				{
					return Entries[y];
				}
			}
			// An unlisted type silently falls back to the first entry, the 1000-ohm Pt3750,
			// instead of raising an error.
			return Entries[0];
		}
	}
}
