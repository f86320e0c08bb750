// Stand-in for DISLIN's C# wrapper: class dislin, whose routines are extern calls into the native
// library libdislin (stubs/dislin/dislin.c, which writes a text trace in place of a plot). Only the
// routines that the example and the tests call. The callback types are the plug-in's own
// (src/Manager.cs), so this file is compiled into the plug-in assembly.
using System;
using System.Runtime.InteropServices;

using DISNet;

/// <summary>
/// DISLIN's routines; each writes a trace line to standard output or to the file named by setfil.
/// </summary>
public class dislin
{
    /// <summary>
    /// Sets the output format.
    /// </summary>
    [DllImport("dislin")]
    public static extern void metafl(String cfmt);

    /// <summary>
    /// Names the file that the next disini writes the trace into.
    /// </summary>
    [DllImport("dislin")]
    public static extern void setfil(String cfil);

    /// <summary>
    /// Starts a plot.
    /// </summary>
    [DllImport("dislin")]
    public static extern void disini();

    /// <summary>
    /// Ends a plot and closes its file.
    /// </summary>
    [DllImport("dislin")]
    public static extern void disfin();

    /// <summary>
    /// Sets the axis ranges; xa and ya are the grid origin of surfun.
    /// </summary>
    [DllImport("dislin")]
    public static extern void graf(float xa, float xe, float xor, float xstp, float ya, float ye, float yor, float ystp);

    /// <summary>
    /// Plots a curve through n points.
    /// </summary>
    [DllImport("dislin")]
    public static extern void curve(float[] xray, float[] yray, int n);

    /// <summary>
    /// Plots a matrix of ixdim × iydim values.
    /// </summary>
    [DllImport("dislin")]
    public static extern void crvmat(float[,] zmat, int ixdim, int iydim, int ixpts, int iypts);

    /// <summary>
    /// Plots the surface z = zfun(x, y) over an ixpts × iypts grid.
    /// </summary>
    [DllImport("dislin")]
    public static extern void surfun(SurfunCB zfun, int ixpts, float xdel, int iypts, float ydel);

    /// <summary>
    /// Plots the parametric surface whose coordinates are zfun(t, p, 1..3).
    /// </summary>
    [DllImport("dislin")]
    public static extern void surfcp(SurfcpCB zfun, float a1, float a2, float astp, float b1, float b2, float bstp);

    /// <summary>
    /// Sets a callback for the user coordinate transformation.
    /// </summary>
    [DllImport("dislin")]
    public static extern void setcbk(SetcbkCB callbk, String copt);

    /// <summary>
    /// The number of characters of cstr without trailing blanks.
    /// </summary>
    [DllImport("dislin")]
    public static extern int trmlen(String cstr);

    /// <summary>
    /// Writes the page size back.
    /// </summary>
    [DllImport("dislin")]
    public static extern void getpag(ref int nxpag, ref int nypag);

    /// <summary>
    /// Asks for a line of text under the label clab; cstr holds the default and takes the answer.
    /// </summary>
    [DllImport("dislin")]
    public static extern void dwgtxt(String clab, System.Text.StringBuilder cstr);
}
