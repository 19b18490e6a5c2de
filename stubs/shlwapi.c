/* Stand-in for StrCmpLogicalW from shlwapi.dll, a Windows library, which
   ListViewColumnSorter calls. Built into libshlwapi.so, where Mono finds it.
   Letters compare ignoring case; each run of digits compares by its value. */
#include <stdint.h>
#include <wctype.h>

static int isDigit(uint16_t c)
{
    return c >= '0' && c <= '9';
}

int StrCmpLogicalW(const uint16_t *x, const uint16_t *y)
{
    while (*x && *y)
    {
        if (isDigit(*x) && isDigit(*y))
        {
            const uint16_t *xEnd, *yEnd;
            while (*x == '0')
            {
                x++;
            }
            while (*y == '0')
            {
                y++;
            }
            for (xEnd = x; isDigit(*xEnd); xEnd++)
            {
            }
            for (yEnd = y; isDigit(*yEnd); yEnd++)
            {
            }
            if (xEnd - x != yEnd - y)
            {
                return xEnd - x < yEnd - y ? -1 : 1;
            }
            for (; x < xEnd; x++, y++)
            {
                if (*x != *y)
                {
                    return *x < *y ? -1 : 1;
                }
            }
        }
        else
        {
            wint_t a = towlower(*x), b = towlower(*y);
            if (a != b)
            {
                return a < b ? -1 : 1;
            }
            x++;
            y++;
        }
    }
    return (*x != 0) - (*y != 0);
}
