/* Stand-in for dch_32.dll, the footswitch device's driver, which can't be had here.
   The pedal presses are read from the text file named by DCH_32_PRESSES, one value a line. */
#include <stdio.h>
#include <stdlib.h>

/* Offset in the file of the next press; kept for the life of the process. */
static long next_press = 0;

/* Reads the next line into line; answers 0 when the file is missing or used up. */
static int read_press(char* line, int size, long* after)
{
    const char* name = getenv("DCH_32_PRESSES");
    FILE* file = name ? fopen(name, "r") : NULL;
    int found = 0;
    if (file == NULL)
    {
        return 0;
    }
    fseek(file, next_press, SEEK_SET);
    if (fgets(line, size, file) != NULL)
    {
        found = 1;
        *after = ftell(file);
    }
    fclose(file);
    return found;
}

int HINET_Init2(const char* param)
{
    char line[256];
    long after;
    return read_press(line, sizeof line, &after);
}

int HINET_Reset(int channel)
{
    return 1;
}

int HINET_Get(int desiredValue, int channelNum, double* val, int watchFootSwitchOnly)
{
    char line[256];
    long after;
    if (!read_press(line, sizeof line, &after))
    {
        return 0;
    }
    next_press = after;
    *val = strtod(line, NULL);
    return 1;
}
