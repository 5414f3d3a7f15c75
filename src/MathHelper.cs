/*
 * Raw byte routines for images with four-byte pixels, working through unsafe pointers with
 * explicit strides so source and target buffers may differ in row length. Filter121 produces one
 * field of an interlaced target: each written row is a 1-2-1 vertical blend of three source rows,
 * and each pixel's first three bytes are then rescaled by its fourth byte. CopyPart copies a
 * rectangle of bytes row by row. Both unroll the inner loop in blocks of 16 bytes and finish the
 * remainder (cnt mod 16) in a tail loop.
 */
namespace BraleLin
{
	public class MathHelper
	{
		/// <summary>
		/// Clamps an int into the byte range, e.g. -5 becomes 0 and 300 becomes 255.
		/// </summary>
		private static byte ByteOf(int v)
		{
			if(v <= 0)
				return 0;
			if(v >= 255)
				return 255;
			return (byte)v;
		}

		/// <summary>
		/// cnt is the bytes per row, dy the source row count; only dy/2 target rows are written,
		/// every second target row, e.g. dy=5 gives two rows. upper_field starts output at target
		/// row 0, otherwise at target row 1.
		/// </summary>
		public static unsafe void Filter121(
			int cnt, int dy,
			byte *ptrTo, int strideTo,
			byte *ptrFrom, int strideFrom, bool upper_field)
		{
			byte *s1 = null, 
				 s2 = null, 
				 s3 = null;


			// For the upper field the first output row has no row above, so the top source row
			// serves as both s1 and s2, mirroring the edge.
			if(upper_field)
			{
				s1 = ptrFrom;
				s2 = ptrFrom;
				s3 = ptrFrom + strideFrom;
			}
			else
			{
				s1 = ptrFrom;
				s2 = ptrFrom + strideFrom;
				s3 = ptrFrom + strideFrom * 2;
				// The lower field writes to odd target rows, so the target pointer starts one row
				// down and rows 0, 1 and 2 feed the first pixel.
				ptrTo = ptrTo + strideTo;
			}

			long left = cnt & 0x0f;
			for(int y = dy / 2; y > 0; y--)
			{
				// On the last output row the row below may be outside the source, so s3 is clamped
				// to the middle row.
				if(y == 1)
					s3 = s2;

				// cnt - 15 lets the loop run only while a full 16-byte block remains, e.g. cnt=20
				// gives one block and leaves 4 bytes for the tail; cnt below 16 skips it entirely.
				for(int i = 0; i < cnt - 15; i += 16)
				{
					// Weights 1, 2, 1 with +2 for rounding before dividing by 4, e.g. 10, 20, 30
					// gives (10+40+30+2)>>2 = 20.
					ptrTo [ 0] = (byte) ((s1 [0] + 
					                      s2 [0] * 2 + 
					                      s3 [0]  +  2) >> 2);
					ptrTo [ 1] = (byte) ((s1 [1] + 
					                      s2 [1] * 2 + 
					                      s3 [1]  +  2) >> 2);
					ptrTo [ 2] = (byte) ((s1 [2] + 
					                      s2 [2] * 2 + 
					                      s3 [2]  +  2) >> 2);
					ptrTo [ 3] = (byte) ((s1 [3] + 
					                      s2 [3] * 2 + 
					                      s3 [3]  +  2) >> 2);

					// Once the fourth byte of the pixel is known, the first three are scaled by
					// 255/fourth, rounded and clamped, e.g. 64 with a fourth byte of 128 becomes
					// (16320+64)/128 = 128; a zero fourth byte leaves them as filtered.
					if(ptrTo [3] != 0)
					{
						int factor = ptrTo [3];
						int div = ptrTo [3] / 2;

						ptrTo [0] = ByteOf((ptrTo [0] * 255 + div) / factor);
						ptrTo [1] = ByteOf((ptrTo [1] * 255 + div) / factor);
						ptrTo [2] = ByteOf((ptrTo [2] * 255 + div) / factor);
					}

					ptrTo [ 4] = (byte) ((s1 [4] + 
					                      s2 [4] * 2 + 
					                      s3 [4]  +  2) >> 2);
					ptrTo [ 5] = (byte) ((s1 [5] + 
					                      s2 [5] * 2 + 
					                      s3 [5]  +  2) >> 2);
					ptrTo [ 6] = (byte) ((s1 [6] + 
					                      s2 [6] * 2 + 
					                      s3 [6]  +  2) >> 2);
					ptrTo [ 7] = (byte) ((s1 [7] + 
					                      s2 [7] * 2 + 
					                      s3 [7]  +  2) >> 2);

					if(ptrTo [7] != 0)
					{
						int factor = ptrTo [7];
						int div = ptrTo [7] / 2;
						ptrTo [4] = ByteOf((ptrTo [4] * 255 + div) / factor);
						ptrTo [5] = ByteOf((ptrTo [5] * 255 + div) / factor);
						ptrTo [6] = ByteOf((ptrTo [6] * 255 + div) / factor);
					}

					ptrTo [ 8] = (byte) ((s1 [8] + 
					                      s2 [8] * 2 + 
					                      s3 [8]  +  2) >> 2);
					ptrTo [ 9] = (byte) ((s1 [9] + 
					                      s2 [9] * 2 + 
					                      s3 [9]  +  2) >> 2);
					ptrTo [10] = (byte) ((s1 [10] + 
					                      s2 [10] * 2 + 
					                      s3 [10] + 2) >> 2);
					ptrTo [11] = (byte) ((s1 [11] + 
					                      s2 [11] * 2 + 
					                      s3 [11] + 2) >> 2);

					if(ptrTo [11] != 0)
					{
						int factor = ptrTo [11];
						int div = ptrTo [11] / 2;
						ptrTo [8] = ByteOf((ptrTo [8] * 255 + div) / factor);
						ptrTo [9] = ByteOf((ptrTo [9] * 255 + div) / factor);
						ptrTo [10] = ByteOf((ptrTo [10] * 255 + div) / factor);
					}

					ptrTo [12] = (byte) ((s1 [12] + 
					                      s2 [12] * 2 + 
					                      s3 [12] + 2) >> 2);
					ptrTo [13] = (byte) ((s1 [13] + 
					                      s2 [13] * 2 + 
					                      s3 [13] + 2) >> 2);
					ptrTo [14] = (byte) ((s1 [14] + 
					                      s2 [14] * 2 + 
					                      s3 [14] + 2) >> 2);
					ptrTo [15] = (byte) ((s1 [15] + 
					                      s2 [15] * 2 + 
					                      s3 [15] + 2) >> 2);

					if(ptrTo [15] != 0)
					{
						int factor = ptrTo [15];
						int div = ptrTo [15] / 2;
						ptrTo [12] = ByteOf((ptrTo [12] * 255 + div) / factor);
						ptrTo [13] = ByteOf((ptrTo [13] * 255 + div) / factor);
						ptrTo [14] = ByteOf((ptrTo [14] * 255 + div) / factor);
					}

					ptrTo += 16;
					s1 += 16;
					s2 += 16;
					s3 += 16;
				}

				// The tail uses index i without moving the pointers; only complete groups of four
				// are rescaled, when i reaches the fourth byte of a group.
				for(int i = 0; i < left; i++)
				{
					ptrTo [i] = (byte) ((s1 [i] + s2 [i] * 2 + s3 [i]  +  2) >> 2);

					if((i & 3) == 3 && ptrTo [i] != 0)
					{
						int factor = ptrTo [i];
						int div = ptrTo [i] / 2;
						ptrTo [i - 3] = ByteOf((ptrTo [i - 3] * 255 + div) / factor);
						ptrTo [i - 2] = ByteOf((ptrTo [i - 2] * 255 + div) / factor);
						ptrTo [i - 1] = ByteOf((ptrTo [i - 1] * 255 + div) / factor);
					}
				}

				// The block loop moved the pointers by cnt - left bytes, so adding left - cnt
				// returns to the row start; two target strides skip the row that belongs to the
				// other field.
				ptrTo = ptrTo + left - cnt + strideTo * 2;
				// The new top row is the old bottom row, so the source advances by two rows each
				// pass, matching the two-row step in the target.
				s1 = s3 + left - cnt;
				s2 = s1 + strideFrom;
				s3 = s2 + strideFrom;
			}
		}

		/// <summary>
		/// Copies dy rows of cnt bytes each; the pointers advance by their own strides, so regions
		/// inside wider buffers can be copied.
		/// </summary>
		public static unsafe void CopyPart(
			int cnt, int dy, 
			byte *ptrTo, int strideTo,
			byte *ptrFrom, int strideFrom)
		{
			int left = cnt & 0x0f;
			cnt -= left;

			// Strides are reduced by the block part because the block loop already advanced the
			// pointers by it, e.g. cnt=20 and stride 100 become 16 and 84, and 16 + 84 reaches the
			// next row.
			strideFrom -= cnt;
			strideTo -= cnt;
			for(int y = dy; y > 0; y--)
			{
				for(int i = 0; i < cnt; i += 16)
				{
					ptrTo [0] = ptrFrom [0];
					ptrTo [1] = ptrFrom [1];
					ptrTo [2] = ptrFrom [2];
					ptrTo [3] = ptrFrom [3];
					ptrTo [4] = ptrFrom [4];
					ptrTo [5] = ptrFrom [5];
					ptrTo [6] = ptrFrom [6];
					ptrTo [7] = ptrFrom [7];
					ptrTo [8] = ptrFrom [8];
					ptrTo [9] = ptrFrom [9];
					ptrTo [10] = ptrFrom [10];
					ptrTo [11] = ptrFrom [11];
					ptrTo [12] = ptrFrom [12];
					ptrTo [13] = ptrFrom [13];
					ptrTo [14] = ptrFrom [14];
					ptrTo [15] = ptrFrom [15];

					ptrTo += 16; ptrFrom += 16;
				}

				// The tail indexes from the pointer without moving it, which is why the stride cut
				// only accounts for the block part.
				for(int i = 0; i < left; i++)
				{
					ptrTo [i] = ptrFrom [i];
				}

				ptrTo += strideTo; 
				ptrFrom += strideFrom;
			}
		}
	}

}
