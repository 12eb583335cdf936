using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Shared
{
	/// <summary>
	/// This class wraps GlyphSet structure returned by Win32 API function GetFontUnicodeRanges.
	/// Also provides some methods which may help determine whether a font contains specific character(s) or not.
	/// </summary>
	[SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
	public class FontGlyphSet
	{
		// Fields
		/// <summary>Windows constant: characters are specified in 8-bit form.</summary>
		private const uint GS_8BIT_INDICES = 0x00000001;
		private const int uintSize = 4;
		private static readonly IntPtr HGDI_ERROR = new IntPtr(-1);
		private readonly uint codePointCount; // number of code points in our set of unicode ranges
		private readonly uint flags; // flags: right now 1 means characters are 8 bit!!	
		private readonly FontRange[] ranges;  // our array of ranges
		private readonly uint size; // size of GlyphSet returned by generic-type GetFontUnicode API		
		private BitArray lookupTable; // fast lookup table (better performance than iterating over ranges).

		//---------------------------------------------
		// Constructor
		//---------------------------------------------

		/// <summary>
		/// Constructs an instance of FontGlyphSet given a Font object.
		/// </summary>
		public FontGlyphSet(Font font)
		{
			IntPtr data = IntPtr.Zero;

			IntPtr oldFontHandle = HGDI_ERROR;
			IntPtr hdc = IntPtr.Zero;
			IntPtr fontHandle = IntPtr.Zero;
			Graphics graphics = null;

			try
			{
				graphics = Graphics.FromHwnd(IntPtr.Zero);
				hdc = graphics.GetHdc();

				fontHandle = font.ToHfont();
				// The font must be selected into the DC before GetFontUnicodeRanges, which reports
				// on the currently selected font.
				oldFontHandle = SelectObject(hdc,fontHandle);

				if (oldFontHandle == HGDI_ERROR)
					throw new Exception("Unexpected failure of SelectObject.");

				// the payload of FontGlyphSet is uint[] only. get the size of uint[].
				size = GetFontUnicodeRanges(hdc, IntPtr.Zero);

				// A zero size means the call failed; allocating zero bytes and reading the header
				// would read past the buffer.
				if (size == 0)
					throw new Exception("Unexpected failure of GetFontUnicodeRanges.");

				// now we are sure. 
				data = Marshal.AllocHGlobal((int) size);

				if (GetFontUnicodeRanges(hdc,data) == 0)
					throw new Exception("Unexpected failure of GetFontUnicodeRanges.");

				// read 4 bytes at a time (a DWORD) and populate our class using it.
				int offset = uintSize; // already read 1st DWORD
				// Skip the first DWORD (cbThis); the layout is cbThis, flAccel, cGlyphsSupported,
				// cRanges, then the WCRANGE array.
				flags = (uint) Marshal.ReadInt32(data,offset);
				offset += uintSize;
				codePointCount = (uint) Marshal.ReadInt32(data,offset);
				offset += uintSize;
				uint count = (uint) Marshal.ReadInt32(data,offset);
				offset += uintSize;

				ranges = new FontRange[count];
				for( uint j = 0; j < count; j++)
				{
					// Each WCRANGE is two 16-bit values, first code point then count, so offset
					// advances 4 bytes per range.
					ushort first = (ushort) Marshal.ReadInt16(data,offset);
					offset += Marshal.SizeOf(typeof(UInt16));
					ushort c = (ushort) Marshal.ReadInt16(data,offset);
					offset += Marshal.SizeOf(typeof(UInt16));
					ranges[j] = new FontRange(first,c);
				}
			}
			finally
			{
				// Freed in finally so the buffer is released even when a read or a later step
				// throws.
				if( data != IntPtr.Zero )
					Marshal.FreeHGlobal(data);

				// Restore the previous font only if selection succeeded; HGDI_ERROR marks that
				// nothing was swapped in.
				if ( oldFontHandle != HGDI_ERROR )
					SelectObject(hdc,oldFontHandle);

				// The HFONT from ToHfont is ours to delete, once it is no longer selected.
				if ( fontHandle != IntPtr.Zero )
					DeleteObject(fontHandle);

				if ( graphics != null )
				{
					// The DC must be released before the Graphics is disposed, and only if GetHdc
					// actually returned one.
					if ( hdc != IntPtr.Zero )
						graphics.ReleaseHdc(hdc);

					graphics.Dispose();
				}
			}
		}

		//---------------------------------------------
		// Properties
		//---------------------------------------------

		public uint CodePointCount
		{
			get
			{
				return this.codePointCount;
			}
		}

		public uint Flags
		{
			get
			{
				return this.flags;
			}
		}

		public bool Is8BitIndices
		{
			get
			{
				return (flags & GS_8BIT_INDICES) != 0;
			}
		}

		public bool IsFastContains
		{
			get
			{
				return lookupTable != null;
			}
			set
			{
				// Setting the current state again is a no-op, so an existing table is not rebuilt.
				if ((lookupTable != null) == value)
					return; 

				if (!value)
				{
					lookupTable = null;
					return;
				}

				// Without ranges the table stays null, so IsFastContains keeps reading false even
				// after being set to true.
				if (ranges != null)
				{
					// One bit per UTF-16 code unit (0..0xFFFF); End is exclusive, so a range with
					// First 0x41 and count 26 sets bits 0x41..0x5A.
					lookupTable = new BitArray(0x10000); // range of possible unicode code points.
					int end;
					int i;

					foreach (FontRange range in ranges)
					{
						end = (int) range.End;
						for (i = range.First; i < end; i++)
							lookupTable[i] = true;
					}
				}
			}
		}

		public uint RangeCount
		{
			get
			{
				return ranges == null ? 0 : (uint) ranges.Length;
			}
		}

		public FontRange[] Ranges
		{
			get
			{
				return this.ranges;
			}
		}

		public uint Size
		{
			get
			{
				return this.size;
			}
		}

		public bool Contains(char charValue)
		{
			// The table, when built, answers in O(1); otherwise every range is scanned.
			if (lookupTable != null)
				return lookupTable[charValue]; // faster

			if (ranges != null)   // slower since it's O(n) operation.
			{
				foreach(FontRange range in ranges)
					if (range.Contains(charValue))
						return true;
			}

			return false;
		}

		//--------------
		// Utility Methods
		//--------------

		public string RemoveAbsent(string inText)
		{
			int count = inText.Length;
			char[] buffer = new char[count];
			int out_count = 0;
		
			for(int i = 0; i < count; i++)
			{
				char c = inText[i];

				// Newline, carriage return and tab are kept even when the font lacks them, so line
				// structure survives.
				if ( Contains( c ) || c == '\n' || c == '\r' || c == '\t') // whitespaces
					buffer[out_count++] = c;
			}

			return new String(buffer,0,out_count);
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public int RemoveAbsent( char[] inText, int inStart, int inLength,
			char[] outText, int outStart )
		{
			int outCount = outStart;
			int end = inStart + inLength;
			// Unlike the string overload, this keeps only characters the font contains; whitespace
			// is not special-cased. Returns the number written.
			for( int i = inStart; i < end; i++ )
			{
				char c = inText[i];
				if( Contains( c ) )
				{
					outText[outCount++] = c;
				}
			}
			// Count of characters written, not the final index in outText.
			return outCount - outStart;
		}

		public string ReplaceAbsent(string inText, char replacement)
		{
			int count = inText.Length;
			char[] buffer = new char[count];
			int outCount = 0;

			for(int i = 0; i < count; i++)
			{
				char c = inText[i];

				// low surrogates are dropped from the output

				if ( c < '\uDC00' || c > '\uDFFF' )
				{
					if ( ! Contains( c ) )
						c = replacement;

					buffer[outCount++] = c;
				}
			}

			return new String(buffer,0,outCount);
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public int ReplaceAbsent( char[] inText, int inStart, int inLength,
			char[] outText, int outStart, char replacement )
		{
			int outCount = outStart;
			int end = inStart + inLength;
			for( int i = inStart; i < end; i++ )
			{
				char c = inText[i];
				// low surrogates are dropped from the output
				if( c < '\uDC00' || c > '\uDFFF' )
				{
					if( !Contains( c ) )
						c = replacement;
					outText[outCount++] = c;
				}
			}
			return outCount - outStart;
		}

		//-------------
		// Win32 APIs
		//-------------

		[DllImport("gdi32.dll")]
		private static extern uint GetFontUnicodeRanges(IntPtr hdc, IntPtr lpgs);

		[DllImport("gdi32.dll")]
		private static extern IntPtr SelectObject(
			IntPtr hdc, // handle to DC
			IntPtr hgdiobj // handle to object
			);

		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);
	}

	/// <summary>Represents a range (or block) of unicode code points.</summary>
	public class FontRange
	{
		// Fields
		private readonly ushort first; // first designated code point of this range
		private readonly uint end; // to make the calculation code easier.

		// constructor

		/// <summary>Calculates the set using parameter.</summary>
		/// <param name="first">The beginning of the range</param>
		/// <param name="count">number of code points in this range.</param>
		public FontRange(ushort first, ushort count)
		{
			this.first = first;
			// Stored as uint so first + count cannot wrap; 0xFFF0 + 0x20 gives end 0x10010.
			this.end = (uint) first + count;
		}

		// properties

		/// <summary>Number of code points in this range.</summary>
		public ushort Count
		{
			get
			{
				// Count and Last are derived from the exclusive end; for first 0x41, count 26, end
				// is 0x5B and Last is 0x5A.
				return (ushort) (this.end - first);
			}
		}

		public uint End
		{
			get
			{
				return this.end;
			}
		}
	
		/// <summary>The first code point that is in this range.</summary>
		public ushort First
		{
			get
			{
				return this.first;
			}
		}

		/// <summary>The last code point of this range.</summary>
		public ushort Last
		{
			get
			{
				return (ushort) (this.end - 1);
			}
		}

		/// <summary>Returns true if the range contains the code point.</summary>
		public bool Contains(ushort codePoint)
		{
			// The upper bound is exclusive.
			return codePoint >= first && codePoint < end;
		}
	}
}
