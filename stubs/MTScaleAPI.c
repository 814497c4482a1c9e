/* Stand-in for MTScaleAPI.dll, the BPLUS scale library that objtraffic_bplus calls. ExecuteTaskInFile
 * follows the task's files: the task file names the scale list, each <Scale> gives DeviceID, its
 * Address and a command file, and each <Command> a CommandText and a data file. It keeps each data
 * file as MTScaleAPI_<ip>.<CommandText>.xml (see scalestub.h) and writes the result file:
 * <MTTaskResult><TaskID/><ReturnCode/><ScaleResults><ScaleResult><DeviceID/><ReturnCode/>...,
 * ReturnCode OK, or Failed for a scale whose files can't be read. Answers 1 (true). */
#include "scalestub.h"

/* Text of the first <tag>...</tag> (or attribute tag="...") at or after from, before limit. */
static const char *xml_value(const char *from, const char *limit, const char *tag, char *out, size_t len)
{
    char open[64];
    const char *p, *e;
    out[0] = 0;
    snprintf(open, sizeof open, "<%s>", tag);
    p = strstr(from, open);
    if (p && (!limit || p < limit)) {
        p += strlen(open);
        e = strchr(p, '<');
    } else {
        snprintf(open, sizeof open, "%s=\"", tag);
        p = strstr(from, open);
        if (!p || (limit && p >= limit)) return NULL;
        p += strlen(open);
        e = strchr(p, '"');
    }
    snprintf(out, len, "%.*s", (int)(e - p), p);
    return e;
}

static int send_commands(const char *dir, const char *ip, const char *datafile)
{
    char path[1024], kind[64], file[256], keep[1024];
    char *commands, *cmd, *data;
    size_t size;
    int ok = 1;
    snprintf(path, sizeof path, "%s/%s", dir, datafile);
    commands = read_all(path, NULL);
    if (!commands) return 0;
    for (cmd = strstr(commands, "<Command>"); cmd; cmd = strstr(cmd + 1, "<Command>")) {
        xml_value(cmd, NULL, "CommandText", kind, sizeof kind);
        xml_value(cmd, NULL, "DataFile", file, sizeof file);
        snprintf(path, sizeof path, "%s/%s", dir, file);
        data = read_all(path, &size);
        if (!data) { ok = 0; continue; }
        snprintf(file, sizeof file, "%s.xml", kind);
        keep_path(keep, sizeof keep, "MTScaleAPI", ip, file);
        write_all(keep, "wb", data, size);
        free(data);
    }
    free(commands);
    return ok;
}

int ExecuteTaskInFile(const char *szTaskID, const char *szInputFile, const char *szOutputFile, int bSynch)
{
    char dir[1024], path[1024], file[256], id[64], ip[64];
    char *task, *list, *scale, *end;
    FILE *out;
    unix_path(dir, sizeof dir, szInputFile);
    if (strrchr(dir, '/')) *strrchr(dir, '/') = 0; else strcpy(dir, ".");
    task = read_all(szInputFile, NULL);
    if (!task) return 0;
    xml_value(task, NULL, "DataFile", file, sizeof file);
    snprintf(path, sizeof path, "%s/%s", dir, file);
    list = read_all(path, NULL);
    unix_path(path, sizeof path, szOutputFile);
    out = fopen(path, "w");
    fprintf(out, "<MTTaskResult><TaskID>%s</TaskID><ReturnCode>%s</ReturnCode><ScaleResults>", szTaskID, list ? "OK" : "Failed");
    for (scale = list ? strstr(list, "<Scale>") : NULL; scale; scale = strstr(end, "<Scale>")) {
        end = strstr(scale, "</Scale>");
        xml_value(scale, end, "DeviceID", id, sizeof id);
        xml_value(scale, end, "Address", ip, sizeof ip);
        xml_value(scale, end, "DataFile", file, sizeof file);
        fprintf(out, "<ScaleResult><DeviceID>%s</DeviceID><ReturnCode>%s</ReturnCode></ScaleResult>", id,
                send_commands(dir, ip, file) ? "OK" : "Failed");
    }
    fprintf(out, "</ScaleResults></MTTaskResult>");
    fclose(out);
    free(list);
    free(task);
    return 1;
}
