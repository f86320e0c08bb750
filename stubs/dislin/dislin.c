/* Stand-in for DISLIN's native library, built into libdislin.so: each routine writes a trace
 * line with its name and arguments, in place of a plot, to standard output or to the file named
 * by setfil. Only the routines of stubs/dislin/dislin.cs. */
#include <stdarg.h>
#include <stdio.h>
#include <string.h>

static FILE *out;
static char file_name[4096];
static float origin_x, origin_y;

/* Where the trace goes: the file that disini opened, else standard output. */
static FILE *sink(void)
{
    return out ? out : stdout;
}

/* Writes one line of the trace and flushes it, so that it keeps its place among the caller's own
 * output. */
static void trace(const char *format, ...)
{
    va_list args;

    va_start(args, format);
    vfprintf(sink(), format, args);
    va_end(args);
    fputc('\n', sink());
    fflush(sink());
}

void metafl(const char *cfmt)
{
    trace("metafl %s", cfmt);
}

void setfil(const char *cfil)
{
    snprintf(file_name, sizeof file_name, "%s", cfil);
    trace("setfil %s", cfil);
}

void disini(void)
{
    if (file_name[0])
        out = fopen(file_name, "w");
    trace("disini");
}

void disfin(void)
{
    trace("disfin");
    if (out)
        fclose(out);
    out = NULL;
    file_name[0] = '\0';
}

void graf(float xa, float xe, float xor, float xstp, float ya, float ye, float yor, float ystp)
{
    origin_x = xa;
    origin_y = ya;
    trace("graf %g %g %g %g %g %g %g %g", xa, xe, xor, xstp, ya, ye, yor, ystp);
}

void curve(const float *xray, const float *yray, int n)
{
    int i;

    trace("curve %d", n);
    for (i = 0; i < n; i++)
        trace("%g %g", xray[i], yray[i]);
}

/* zmat holds ixdim rows of iydim values, one after the other. */
void crvmat(const float *zmat, int ixdim, int iydim, int ixpts, int iypts)
{
    int i, j;

    trace("crvmat %d %d %d %d", ixdim, iydim, ixpts, iypts);
    for (i = 0; i < ixdim; i++)
    {
        for (j = 0; j < iydim; j++)
            fprintf(sink(), "%g%s", zmat[i * iydim + j], j + 1 < iydim ? " " : "\n");
        fflush(sink());
    }
}

void surfun(float (*zfun)(float, float), int ixpts, float xdel, int iypts, float ydel)
{
    int i, j;

    trace("surfun %d %g %d %g", ixpts, xdel, iypts, ydel);
    for (i = 0; i < ixpts; i++)
        for (j = 0; j < iypts; j++)
        {
            float x = origin_x + i * xdel, y = origin_y + j * ydel;
            trace("%g %g %g", x, y, zfun(x, y));
        }
}

void surfcp(float (*zfun)(float, float, int), float a1, float a2, float astp, float b1, float b2, float bstp)
{
    int i, j;

    trace("surfcp %g %g %g %g %g %g", a1, a2, astp, b1, b2, bstp);
    for (i = 0; a1 + i * astp <= a2 + astp / 1000; i++)
        for (j = 0; b1 + j * bstp <= b2 + bstp / 1000; j++)
        {
            float t = a1 + i * astp, p = b1 + j * bstp;
            trace("%g %g %g", zfun(t, p, 1), zfun(t, p, 2), zfun(t, p, 3));
        }
}

void setcbk(void (*callbk)(float *, float *), const char *copt)
{
    trace("setcbk %s", copt);
}

int trmlen(const char *cstr)
{
    int n = (int)strlen(cstr);

    while (n > 0 && cstr[n - 1] == ' ')
        n--;
    trace("trmlen %s", cstr);
    return n;
}

void getpag(int *nxpag, int *nypag)
{
    *nxpag = 2970;
    *nypag = 2100;
    trace("getpag %d %d", *nxpag, *nypag);
}

/* No dialog here: the answer is the default that cstr holds. */
void dwgtxt(const char *clab, char *cstr)
{
    trace("dwgtxt %s %s", clab, cstr);
}
