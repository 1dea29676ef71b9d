/*
 * Fits a natural cubic spline through integer knot positions x and values y, then samples it into
 * 256-point or 36-point tables. calcParam must run first on the same knots: it fills the shared
 * static array M with second derivatives, which calcY256 reads to evaluate the curve. The two
 * table builders rescale positions and results and clamp each value through convert.
 */
namespace Beldevo.Brabetra.Client.Common
{
	/// <summary>
	/// 三次样条算法类
	/// </summary>
	public class SanCiYangTiao
	{
		static int MAXIMUM_NODES = 36;
		static int nodes = 256;
		static float ruler = 240;
		static float scale  = 2.4f;
		static float [] M = new float[MAXIMUM_NODES];  

		public static void calcParam(int iNumber, int[] x, float[]y)
		{
			// At most 36 knots fit these arrays and M. Forward elimination fills a and c, and back
			// substitution fills M. Because a[0], c[0] and M[n] are zero, both end second
			// derivatives are zero. With two knots the loop is skipped, so M stays zero and the
			// curve is a straight line.
			float[] a = new float[MAXIMUM_NODES];
			float[] c = new float[MAXIMUM_NODES];
			int n =iNumber-1;

			a[0] = 0.0f;  
			c[0] = 0.0f;

			for (int i = 1; i < n; i++)
			{
				float h = x[i] - x[i-1];
				float m1 = x[i+1] - x[i];
				float d = 6.0f / (x[i+1] - x[i-1]);   
				d *= (y[i+1]-y[i])/m1 - (y[i]-y[i-1])/h;
				float h1 = h/(x[i+1] - x[i-1]);   

				a[i] = (d-h1*a[i-1])/(2+h1*c[i-1]);
				c[i] = (h1-1)/(2+h1*c[i-1]);
			}

			M[n] = 0.0f;

			for (int k = n-1; k >= 0 ; k--)
			{
				M[k] = a[k] + c[k]*M[k+1];
			}
		}


		public static double [] calcY36(int[] x, float [] y, int iNumber)
		{   
			double[] d = new double[MAXIMUM_NODES];

			for( int i = 1; i <= 9 ; i ++)
			{
				// i from 1 to 9 samples at 2.4 to 21.6, i from 10 to 26 at (i-8)*12 (24 to 216),
				// and i from 27 to 36 at 218.4 to 240; dividing by scale maps each result into 0
				// to 100.
				d[i-1] = convert(calcY256(i*scale, x, y, iNumber)/scale,MAXIMUM_NODES);       
			}
			for( int i = 10; i <= 26; i ++)
			{
				d[i-1] = convert(calcY256((i-8)*5*scale,x, y, iNumber)/scale,MAXIMUM_NODES);
			}
			for(int i = 27; i <= 36; i ++)
			{
				d[i-1] = convert(calcY256((i+64)*scale, x, y, iNumber)/scale, MAXIMUM_NODES);
			}
			return d;
		}

		/// <summary>
		/// Finds the first knot at or above pos. Past the last knot, the last knot's value is
		/// returned.
		/// </summary>
		public static double calcY256(float pos, int[] x, float [] y, int iNumber)
		{
			int j = 1;
			for (; j < iNumber; j++)
			{
				if (pos == x[j])
				{
					return y[j];
				}
				if (pos < x[j])
				{
					break;
				}
			}

			// A position below x[0] stops at j=1 and is extrapolated along the first segment.
			if (j >= iNumber)
			{
				return y[iNumber - 1];
			}
			double y256 = 0;
			double a = x[j] - pos;
			double b = pos - x[j - 1];
			double h = x[j] - x[j - 1];
			if (h == 0)
			{
				return y[j];
			}
			y256 = M[j - 1] * (a * a * a) / (6.0f * h);
			y256 += M[j] * (b * b * b) / (6.0f * h);
			y256 += (y[j - 1] / h - h * M[j - 1] / 6.0f) * a;
			y256 += (y[j] / h - h * M[j] / 6.0f) * b;

			return y256;
		}

		public static double[] calc256Y(int[] x, float [] y, int iNumber)
		{
			double[] d= new double[nodes];
			for(int i = 0;  i < nodes; i ++)
			{
				// Position i*240/255 runs from 0 to 240, and each result is scaled by 255/240
				// before clamping to the range 0 to 256.
				d[i] = convert(calcY256(ruler/(nodes-1)*i,x, y, iNumber)*(nodes-1)/ruler, nodes);
			}
			return d;
		}


		public static double convert(double d, int length)
		{
			float d1 =(float)d; 
            
			if (d1 < 0)
			{
				d1 = 0;
			}

            // Lengths other than 36 and 256 get only the lower clamp at zero.
            switch (length)
            {
                case 36:
                    if (d1 > 100)
                    {
                        d1 = 100; 
                    }
                    break;

                case 256:
                    if (d1 > 256)
                    {
                        d1 = 256;
                    }
                    break;
            }

			return d1;
		}
	}
}
