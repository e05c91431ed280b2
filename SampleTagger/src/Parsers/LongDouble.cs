/*
 * Converts between 80-bit extended-precision values and doubles by moving their bit fields by
 * hand: sign, exponent, mantissa and, for the 80-bit form, an explicit integer bit. The flag picks
 * big- or little-endian order for the 10-byte array, while the work inside is done in
 * little-endian order to match BitConverter's indexing.
 */
using System;

namespace SampleTagger.Parsers
{
	/// <summary>
	/// Conversion between 80-bit extended precision values and doubles.
	/// </summary>
	internal class LongDouble
	{
		/// <summary>
		/// Returns a new reversed array and leaves the input unchanged.
		/// </summary>
		private static byte[] IndianSwap(byte[] data)
		{
			int length = data.Length;
			byte[] swapped = new byte[length];
			for (int i = 0; i < length; i++)
				swapped[i] = data[length - 1 - i];
			return swapped;
		}
		
		public static double ToDouble(byte[] Value, bool BigIndian)
		{
			if (Value == null)
				throw new ArgumentNullException("Value");
			if (Value.Length != 10)
				throw new ArgumentException("Combination of Value length and StartIndex was not large enough.");
			if (BigIndian)
				Value = IndianSwap(Value);
			
			byte sign = (byte)(Value[9] & 0x80);
			// The 15-bit exponent spans the two top bytes, and the bits below the integer bit form
			// a 63-bit fraction.
			short exponent = (short)(((Value[9] & 0x7F) << 8) | Value[8]);
			byte integerBit = (byte)(Value[7] & 0x80);
			long mantissa = Value[7] & 0x7F;
			for (int i = 6; i >= 0; i--) {
				mantissa <<= 8;
				mantissa |= Value[i];
			}
			
			if (exponent == 0)
				return 0.0;
			if (integerBit == 0)
				throw new NotSupportedException();
			if (exponent == 0x7FFF) {
				if (mantissa != 0)
					return double.NaN;
				if (sign == 0)
					return double.PositiveInfinity;
				return double.NegativeInfinity;
			}
			
			// Dropping 11 bits leaves the 52 fraction bits a double holds, and 0x3C00 is the gap
			// between the two biases (0x3FFF - 0x3FF); 44100 is stored with exponent 0x400E, which
			// becomes 0x40E, that is 1023+15.
			mantissa >>= 11;
			exponent -= 0x3C00;
			if (exponent >= 0x7FF)
				throw new OverflowException();
			if (exponent < -51)
				return 0.0;
			// Results too small for a normal double become subnormal: the implicit bit 52 is set
			// and the mantissa is shifted right by 1 - exponent, and below -51 nothing would
			// remain, so 0.0 is returned.
			if (exponent <= 0) {
				mantissa |= 0x10000000000000L;
				mantissa >>= 1 - exponent;
				exponent = 0;
			}
			
			// BitConverter supplies the mantissa bytes, and the top 12 bits of bytes 7 and 6 are
			// then overwritten with the sign and 11-bit exponent.
			byte[] bytes = BitConverter.GetBytes(mantissa);
			bytes[7] = (byte)(sign | (exponent >> 4));
			bytes[6] = (byte)(((exponent & 0x0F) << 4) | bytes[6]);
			return BitConverter.ToDouble(bytes, 0);
		}
		
		public static byte[] GetBytes(double Value, bool BigIndian)
		{
			byte[] bytes = BitConverter.GetBytes(Value);
			byte sign = (byte)(bytes[7] & 0x80);
			short exponent = (short)(((bytes[7] & 0x7F) << 4) | ((bytes[6] & 0xF0) >> 4));
			byte integerBit = 0x80;
			long mantissa = bytes[6] & 0x0F;
			for (int i = 5; i >= 0; i--) {
				mantissa <<= 8;
				mantissa |= bytes[i];
			}
			mantissa <<= 11;
			
			// An all-ones exponent (infinity or NaN) maps to 0x7FFF; zero clears the integer bit;
			// a subnormal double is shifted left until its top bit is set, lowering the exponent
			// once per shift, and that top bit is then cleared because integerBit supplies it.
			if (exponent == 0x7FF) {
				exponent = 0x7FFF;
			} else if (exponent == 0 && mantissa == 0) {
				integerBit = 0;
			} else {
				if (exponent == 0) {
					mantissa <<= 1;
					while (mantissa > 0) {
						exponent--;
						mantissa <<= 1;
					}
					mantissa &= long.MaxValue;
				}
				exponent += 0x3C00;
			}
			
			byte[] result = new byte[10];
			BitConverter.GetBytes(mantissa).CopyTo(result, 0);
			result[9] = (byte)(sign | (exponent >> 8));
			result[8] = (byte)(exponent & 0xFF);
			result[7] = (byte)(integerBit | result[7]);
			if (BigIndian)
				result = IndianSwap(result);
			return result;
		}
	}
}
