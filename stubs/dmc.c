/*
 * Stand-in for the DMC Function library (VeltevikDMC.dll) and the motion controllers
 * behind it. No hardware here: two simulated controllers in the registry (1: USB,
 * "T1000 Motion"; 2: Ethernet at this machine's loopback address, "T1000 Spare"; no
 * network is used). Each keeps its variables, arrays, downloaded program, event mask and
 * eight axes (A-H, also X Y Z W) whose moves end at their commanded position after a
 * short time.
 *
 * Replies follow the controller: each command answers ":" (after "value\r\n" when it
 * returns one); an unknown or bad command answers "?" and the call returns -2.
 * Commands interpreted (only those this library and the printer's motion code send):
 *   name=expr  name[i]=expr  name=?  name[i]=?     variables and array elements
 *   MG items      message: "text", numbers, variables, operands (_DM, _TPx, _BGx ...);
 *                 inside a running program it is sent as an unsolicited message
 *   DM name[n],.. DA name[0],.. (DA *[0] all)      array memory, 16000 elements
 *   EI m[,p]      event mask: bits 0-7 axis complete, 8 all complete, 13 program stopped
 *   TC0 TC1       last error code (and its text)
 *   XQ #label  HX  EN  WT ms  JP #label  UI n      program execution, user interrupt
 *   SP AC DC PA PR (n,n,.. or X=n), BG ST AB HM [axes], SH MO [axes],
 *   DP DE (define position), TP TD RP [axes]       motion; HM makes the next BG a move
 *                                                  to the home switch, at position 0
 *   BP BN         burn program / parameters (accepted, nothing to keep)
 * An axis moves in motor units (RP and TD read them); TP reads its main encoder. The
 * printer's axes (see IrisDMCMotion): X and Y, the gantry servos, read their motor
 * encoder on TP and the gantry's linear encoders (1 count a micron, 2 motor counts each)
 * on TD; Z, the carriage stepper, reads its steps (5897 an inch) on TD and the carriage's
 * linear encoder (1 count a micron) on TP. The first controller's Z encoder is shared with
 * the carriage board's position counter (ezusb.c) through standin.c, kept there each time the
 * axes are brought up to date (every 5 ms, and in DMCWaitForMotionComplete).
 * Expressions are evaluated left to right (+ - * /), as the controller does.
 * Binary commands (the stand-in's own form): 0x80, a length byte, the ASCII command.
 * Notifications go to the thread given at open through the poster the caller registers
 * (DMCSetThreadMessagePoster): 1152 interrupt (wParam = event), 1154 unsolicited message
 * (lParam = its key for GetUnsolicitedMsgFromLParam), 1156 the handle is closing.
 * Threads: the ticker (started by the first open) brings the axes up to date, and each XQ runs
 * its program on a thread of its own. When the library is unloaded (at the process's end) they
 * are told to stop, a program in WT included, and waited for, so none outlives the library;
 * nothing is posted from then on.
 */
#include <ctype.h>
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define OK 0
#define ERR_TIMEOUT -1
#define ERR_COMMAND -2
#define ERR_CONTROLLER -3
#define ERR_FILE -4
#define ERR_HANDLE -6
#define ERR_ARGUMENT -12
#define ERR_REGISTRY -18

#define AXES 8
#define ARRAY_MEMORY 16000
#define RECORD_SIZE 148

typedef struct { char name[9]; double value; } variable;
typedef struct { char name[9]; int length; double *values; } array;
typedef struct {
    double position, start, target, speed, accel, decel;
    double startTime, duration;
    int moving, motorOff;
    double pending; int hasPending;
} axis;

typedef struct {
    const char *model; short modelId, productType; int timeout, serial; const char *description, *ip; int tcpPort;
    int deleted;
    variable vars[128]; int nvars;
    array arrays[32]; int narrays;
    char program[65536];
    axis axes[AXES];
    int eventMask, lastError, programRunning, programStop;
    pthread_t programThread; int programStarted;
} controller;

typedef struct { int used, controller, threadId; } handle;

static controller controllers[] = {
    { "DMC4040", 4000, 3, 5000, 40123, "T1000 Motion", "", 0 },
    { "DMC4040", 4000, 4, 5000, 40124, "T1000 Spare", "127.0.0.1", 23 },
};
#define CONTROLLER_COUNT (int)(sizeof(controllers) / sizeof(controllers[0]))

static handle handles[32];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int (*poster)(unsigned thread, unsigned msg, unsigned wParam, int lParam);
static char *unsolicited[256];
static int nextKey = 1;
static pthread_t ticker;
static int tickerStarted, stopping;

extern double standinCarriageMicrons;

static double now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

void DMCSetThreadMessagePoster(int (*p)(unsigned, unsigned, unsigned, int)) { poster = p; }

/* ---------- registry ---------- */

static controller *entry(int number)  /* 1-based among the entries not deleted */
{
    for (int i = 0; i < CONTROLLER_COUNT; i++)
        if (!controllers[i].deleted && --number == 0)
            return &controllers[i];
    return NULL;
}

int DMCEnumVeltevikRegistry(uint16_t *count, uint8_t *records)
{
    int n = 0;
    for (int i = 0; i < CONTROLLER_COUNT; i++) {
        controller *c = &controllers[i];
        if (c->deleted)
            continue;
        if (records && n < *count) {
            uint8_t *r = records + n * RECORD_SIZE;
            memset(r, 0, RECORD_SIZE);
            strncpy((char *)r + 2, c->model, 15);
            memcpy(r + 18, &c->modelId, 2);
            memcpy(r + 20, &c->productType, 2);
            memcpy(r + 24, &c->timeout, 4);
            memcpy(r + 32, &c->serial, 4);
            if (c->productType == 4) {
                memcpy(r + 36, &c->tcpPort, 4);
                strncpy((char *)r + 40, c->ip, 31);
            }
            strncpy((char *)r + 132, c->description, 15);
        }
        n++;
    }
    if (records && n > *count)
        n = *count;
    *count = (uint16_t)n;
    return OK;
}

int DMCDeleteVeltevikRegistry(short number)
{
    controller *c = entry(number);
    if (!c)
        return ERR_REGISTRY;
    c->deleted = 1;
    return OK;
}

/* The selection dialog: with no one to ask, the first entry is chosen. */
int DMCSelectController(int hwnd) { return entry(1) ? 1 : 0; }
void DMCEditRegistry(int hwnd) { }

/* ---------- notifications ---------- */

static void post_all(controller *c, unsigned msg, unsigned wParam, const char *text)
{
    for (int h = 0; h < 32; h++) {
        if (!handles[h].used || &controllers[handles[h].controller] != c || !handles[h].threadId || !poster || stopping)
            continue;
        int key = 0;
        if (text) {
            key = nextKey++ % 256;
            free(unsolicited[key]);
            unsolicited[key] = strdup(text);
        }
        poster(handles[h].threadId, msg, wParam, key);
    }
}

void GetUnsolicitedMsgFromLParam(int lParam, char *message)
{
    pthread_mutex_lock(&lock);
    message[0] = 0;
    if (lParam > 0 && lParam < 256 && unsolicited[lParam]) {
        strncpy(message, unsolicited[lParam], 1023);
        message[1023] = 0;
        free(unsolicited[lParam]);
        unsolicited[lParam] = NULL;
    }
    pthread_mutex_unlock(&lock);
}

/* ---------- axes ---------- */

static int axis_index(char letter)
{
    const char *names = "ABCDEFGH", *alias = "XYZW";
    letter = toupper(letter);
    const char *p = strchr(alias, letter);
    if (p && letter)
        return p - alias;
    p = strchr(names, letter);
    return p && letter ? p - names : -1;
}

/* Main encoder (TP) counts per motor unit, and auxiliary (TD) counts per motor unit. */
static const double mainRatio[AXES] = { 1, 1, 25400.0 / 5897.0, 1, 1, 1, 1, 1 };
static const double auxRatio[AXES] = { 0.5, 0.5, 1, 1, 1, 1, 1, 1 };

static double axis_position(axis *a)
{
    if (!a->moving)
        return a->position;
    double f = (now() - a->startTime) / a->duration;
    return a->start + (a->target - a->start) * (f > 1 ? 1 : f);
}

static void update_axes(controller *c)
{
    int completed = 0;
    for (int i = 0; i < AXES; i++) {
        axis *a = &c->axes[i];
        if (a->moving && now() - a->startTime >= a->duration) {
            a->moving = 0;
            a->position = a->target;
            completed = 1;
            if (c->eventMask & (1 << i))
                post_all(c, 1152, 208 + i, NULL);
        }
    }
    if (c == &controllers[0])
        standinCarriageMicrons = axis_position(&c->axes[2]) * mainRatio[2];
    if (completed && (c->eventMask & (1 << 8))) {
        int any = 0;
        for (int i = 0; i < AXES; i++)
            any |= c->axes[i].moving;
        if (!any)
            post_all(c, 1152, 216, NULL);
    }
}

static void *tick(void *unused)
{
    pthread_mutex_lock(&lock);
    while (!stopping) {
        for (int i = 0; i < CONTROLLER_COUNT; i++)
            update_axes(&controllers[i]);
        pthread_mutex_unlock(&lock);
        usleep(5000);
        pthread_mutex_lock(&lock);
    }
    pthread_mutex_unlock(&lock);
    return NULL;
}

static void begin(controller *c, int i)
{
    axis *a = &c->axes[i];
    if (!a->hasPending || a->moving || a->motorOff)
        return;
    a->start = a->position;
    a->target = a->pending;
    a->hasPending = 0;
    double speed = a->speed > 0 ? a->speed : 25000;
    a->duration = fabs(a->target - a->start) / speed;
    if (a->duration > 0.5) a->duration = 0.5;
    if (a->duration < 0.02) a->duration = 0.02;
    a->startTime = now();
    a->moving = 1;
}

/* ---------- expressions ---------- */

static variable *find_var(controller *c, const char *name, int create)
{
    for (int i = 0; i < c->nvars; i++)
        if (strcmp(c->vars[i].name, name) == 0)
            return &c->vars[i];
    if (!create || c->nvars == 128)
        return NULL;
    variable *v = &c->vars[c->nvars++];
    snprintf(v->name, sizeof v->name, "%s", name);
    v->value = 0;
    return v;
}

static array *find_array(controller *c, const char *name)
{
    for (int i = 0; i < c->narrays; i++)
        if (strcmp(c->arrays[i].name, name) == 0)
            return &c->arrays[i];
    return NULL;
}

static int array_memory_free(controller *c)
{
    int used = 0;
    for (int i = 0; i < c->narrays; i++)
        used += c->arrays[i].length;
    return ARRAY_MEMORY - used;
}

static const char *skip(const char *s) { while (*s == ' ' || *s == '\t') s++; return s; }

static int read_name(const char **s, char *name)
{
    int n = 0;
    while ((isalnum((unsigned char)**s) || **s == '_') && n < 8)
        name[n++] = *(*s)++;
    name[n] = 0;
    return n;
}

/* An operand such as _DM, _TPX, _BGA, _RPY, _MOX, _SPX, _TC. */
static int operand(controller *c, const char *name, double *value)
{
    if (strcmp(name, "_DM") == 0) { *value = array_memory_free(c); return 1; }
    if (strcmp(name, "_TC") == 0) { *value = c->lastError; return 1; }
    if (strlen(name) == 4) {
        int i = axis_index(name[3]);
        if (i < 0) return 0;
        axis *a = &c->axes[i];
        if (!strncmp(name, "_TP", 3)) { *value = round(axis_position(a) * mainRatio[i]); return 1; }
        if (!strncmp(name, "_TD", 3)) { *value = round(axis_position(a) * auxRatio[i]); return 1; }
        if (!strncmp(name, "_RP", 3) || !strncmp(name, "_DE", 3))
            { *value = round(axis_position(a)); return 1; }
        if (!strncmp(name, "_BG", 3)) { *value = a->moving; return 1; }
        if (!strncmp(name, "_MO", 3)) { *value = a->motorOff; return 1; }
        if (!strncmp(name, "_SP", 3)) { *value = a->speed; return 1; }
        if (!strncmp(name, "_AC", 3)) { *value = a->accel; return 1; }
        if (!strncmp(name, "_DC", 3)) { *value = a->decel; return 1; }
    }
    return 0;
}

static int term(controller *c, const char **s, double *value)
{
    char name[9];
    *s = skip(*s);
    if (**s == '-' || **s == '+' || isdigit((unsigned char)**s) || **s == '.') {
        char *end;
        *value = strtod(*s, &end);
        if (end == *s) return 0;
        *s = end;
        return 1;
    }
    if (!read_name(s, name))
        return 0;
    if (name[0] == '_')
        return operand(c, name, value);
    if (**s == '[') {
        double index;
        (*s)++;
        array *a = find_array(c, name);
        if (!term(c, s, &index) || *(*s = skip(*s)) != ']' || !a || index < 0 || index >= a->length)
            return 0;
        (*s)++;
        *value = a->values[(int)index];
        return 1;
    }
    variable *v = find_var(c, name, 0);
    if (!v) return 0;
    *value = v->value;
    return 1;
}

static int expression(controller *c, const char **s, double *value)
{
    if (!term(c, s, value))
        return 0;
    for (;;) {
        *s = skip(*s);
        char op = **s;
        double right;
        if (op != '+' && op != '-' && op != '*' && op != '/')
            return 1;
        (*s)++;
        if (!term(c, s, &right))
            return 0;
        if (op == '+') *value += right;
        else if (op == '-') *value -= right;
        else if (op == '*') *value *= right;
        else if (right == 0) return 0;
        else *value /= right;
    }
}

static void append(char *out, int cap, const char *text)
{
    if (out && (int)(strlen(out) + strlen(text)) < cap)
        strcat(out, text);
}

static void append_number(char *out, int cap, double value)
{
    char text[64];
    snprintf(text, sizeof text, value < 0 ? "%.4f" : " %.4f", value);
    append(out, cap, text);
}

/* ---------- commands ---------- */

static int run(controller *c, const char *commands, char *out, int cap, int inProgram);
static void start_program(controller *c, const char *label);

/* Per-axis values: "n,n,.." by position, or "X=n" by name. */
static int axis_values(controller *c, const char *args, double *values, int *set)
{
    memset(set, 0, sizeof(int) * AXES);
    args = skip(args);
    if (isalpha((unsigned char)args[0]) && args[1] == '=') {
        int i = axis_index(args[0]);
        const char *p = args + 2;
        if (i < 0 || !expression(c, &p, &values[i]) || *skip(p)) return 0;
        set[i] = 1;
        return 1;
    }
    for (int i = 0; i < AXES && *args; i++) {
        args = skip(args);
        if (*args != ',') {
            if (!expression(c, &args, &values[i])) return 0;
            set[i] = 1;
            args = skip(args);
        }
        if (*args == ',') args++;
        else if (*args) return 0;
    }
    return 1;
}

/* Axis letters "XY", or all axes when empty. */
static int axis_list(const char *args, int *chosen)
{
    args = skip(args);
    for (int i = 0; i < AXES; i++) chosen[i] = !*args;
    for (; *args && *args != ' '; args++) {
        int i = axis_index(*args);
        if (i < 0) return 0;
        chosen[i] = 1;
    }
    return *skip(args) == 0;
}

static int command(controller *c, const char *cmd, char *out, int cap, int inProgram)
{
    char name[9], text[1024];
    const char *p = cmd;
    double value, values[AXES];
    int set[AXES];

    /* Assignment or query */
    if (read_name(&p, name) && name[0] != '_' && (*skip(p) == '=' || *p == '[')) {
        double *target = NULL;
        p = skip(p);
        if (*p == '[') {
            double index;
            array *a = find_array(c, name);
            p++;
            if (!a || !expression(c, &p, &index) || *(p = skip(p)) != ']' || index < 0 || index >= a->length) return 0;
            target = &a->values[(int)index];
            p = skip(p + 1);
        }
        if (*p != '=') return 0;
        p = skip(p + 1);
        if (*p == '?' && !*skip(p + 1)) {
            if (!target) {
                variable *v = find_var(c, name, 0);
                if (!v) return 0;
                target = &v->value;
            }
            append_number(out, cap, *target);
            append(out, cap, "\r\n");
            return 1;
        }
        if (!expression(c, &p, &value) || *skip(p)) return 0;
        if (!target) {
            variable *v = find_var(c, name, 1);
            if (!v) return 0;
            target = &v->value;
        }
        *target = value;
        return 1;
    }

    p = cmd;
    char op[3] = { toupper((unsigned char)p[0]), p[0] ? toupper((unsigned char)p[1]) : 0, 0 };
    const char *args = p[0] && p[1] ? p + 2 : p + strlen(p);

    if (!strcmp(op, "MG")) {
        text[0] = 0;
        args = skip(args);
        while (*args) {
            if (*args == '"') {
                const char *end = strchr(args + 1, '"');
                if (!end) return 0;
                strncat(text, args + 1, end - args - 1);
                args = end + 1;
            } else {
                if (!expression(c, &args, &value)) return 0;
                append_number(text, sizeof text, value);
            }
            args = skip(args);
            if (*args == ',') args = skip(args + 1);
            else if (*args) return 0;
        }
        strcat(text, "\r\n");
        if (inProgram)
            post_all(c, 1154, 0, text);
        else
            append(out, cap, text);
        return 1;
    }
    if (!strcmp(op, "DM") || !strcmp(op, "DA")) {
        char list[256];
        snprintf(list, sizeof list, "%s", args);
        for (char *item = strtok(list, ","); item; item = strtok(NULL, ",")) {
            const char *q = skip(item);
            double length = 0;
            int all = *q == '*';
            if (all) q++;
            else if (!read_name(&q, name)) return 0;
            if (*q == '[') { q++; if (!expression(c, &q, &length) || *skip(q) != ']') return 0; }
            if (op[1] == 'M') {
                if (find_array(c, name) || c->narrays == 32 || length < 1 || length > array_memory_free(c)) return 0;
                array *a = &c->arrays[c->narrays++];
                snprintf(a->name, sizeof a->name, "%s", name);
                a->length = (int)length;
                a->values = calloc(a->length, sizeof(double));
            } else {
                for (int i = c->narrays - 1; i >= 0; i--) {
                    if (!all && strcmp(c->arrays[i].name, name)) continue;
                    free(c->arrays[i].values);
                    c->arrays[i] = c->arrays[--c->narrays];
                }
            }
        }
        return 1;
    }
    if (!strcmp(op, "EI")) {
        double mask = 0;
        args = skip(args);
        if (*args && !expression(c, &args, &mask)) return 0;
        c->eventMask = (int)mask;
        return 1;
    }
    if (!strcmp(op, "TC")) {
        static const char *texts[] = { "", "Unrecognized command", "Command only valid from program",
            "Command not valid in program", "Operand error", "Input buffer full" };
        int code = c->lastError;
        snprintf(text, sizeof text, " %d%s%s\r\n", code, atoi(skip(args)) ? " " : "",
                 atoi(skip(args)) ? texts[code < 6 ? code : 0] : "");
        append(out, cap, text);
        return 1;
    }
    if (!strcmp(op, "XQ")) {
        if (c->programRunning) return 0;
        args = skip(args);
        char label[16] = "";
        if (*args == '#') { const char *q = args + 1; read_name(&q, label); }
        start_program(c, label);
        return 1;
    }
    if (!strcmp(op, "HX")) { c->programStop = 1; return 1; }
    if (!strcmp(op, "UI")) {
        double n;
        args = skip(args);
        if (!expression(c, &args, &n) || n < 0 || n > 15) return 0;
        post_all(c, 1152, 240 + (int)n, NULL);
        return 1;
    }
    if (!strcmp(op, "WT")) {
        double ms;
        if (!inProgram || !expression(c, &args, &ms)) return 0;
        pthread_mutex_unlock(&lock);
        for (double end = now() + ms / 1000; now() < end && !c->programStop; )
            usleep(1000);
        pthread_mutex_lock(&lock);
        return 1;
    }
    if (!strcmp(op, "SP") || !strcmp(op, "AC") || !strcmp(op, "DC") || !strcmp(op, "PA") || !strcmp(op, "PR")
        || !strcmp(op, "DP") || !strcmp(op, "DE")) {
        if (!axis_values(c, args, values, set)) return 0;
        for (int i = 0; i < AXES; i++) {
            if (!set[i]) continue;
            axis *a = &c->axes[i];
            if (op[0] == 'S') a->speed = values[i];
            else if (op[0] == 'A') a->accel = values[i];
            else if (!strcmp(op, "DC")) a->decel = values[i];
            else if (op[1] == 'A') { a->pending = values[i]; a->hasPending = 1; }
            else if (op[1] == 'R') { a->pending = axis_position(a) + values[i]; a->hasPending = 1; }
            else if (a->moving) return 0;
            else a->position = values[i];
        }
        return 1;
    }
    if (!strcmp(op, "BP") || !strcmp(op, "BN")) return 1;
    if (!strcmp(op, "BG") || !strcmp(op, "ST") || !strcmp(op, "AB") || !strcmp(op, "SH") || !strcmp(op, "MO")
        || !strcmp(op, "HM") || !strcmp(op, "TP") || !strcmp(op, "TD") || !strcmp(op, "RP")) {
        int chosen[AXES], first = 1;
        if (!axis_list(args, chosen)) return 0;
        for (int i = 0; i < AXES; i++) {
            if (!chosen[i]) continue;
            axis *a = &c->axes[i];
            if (!strcmp(op, "BG")) {
                if (a->moving && *skip(args)) return 0;
                begin(c, i);
            } else if (!strcmp(op, "ST") || !strcmp(op, "AB")) {
                a->position = round(axis_position(a));
                a->moving = 0;
                a->hasPending = 0;
            } else if (!strcmp(op, "HM")) {
                a->pending = 0;
                a->hasPending = 1;
            } else if (!strcmp(op, "SH")) {
                a->motorOff = 0;
            } else if (!strcmp(op, "MO")) {
                if (a->moving) return 0;
                a->motorOff = 1;
            } else {
                if (!first) append(out, cap, ",");
                double ratio = op[1] == 'P' && op[0] == 'T' ? mainRatio[i] : op[1] == 'D' ? auxRatio[i] : 1;
                append_number(out, cap, round(axis_position(a) * ratio));
                first = 0;
            }
        }
        if (!first) append(out, cap, "\r\n");
        if (!strcmp(op, "AB") && c->programRunning) c->programStop = 1;
        return 1;
    }
    return 0;
}

/* Runs the commands, one reply each; stops at the first bad one with "?". */
static int run(controller *c, const char *commands, char *out, int cap, int inProgram)
{
    char one[1024];
    int n = 0, quoted = 0;
    for (const char *p = commands;; p++) {
        if (*p == '"') quoted = !quoted;
        if (*p && (quoted || (*p != ';' && *p != '\r' && *p != '\n'))) {
            if (n < 1023) one[n++] = *p;
            continue;
        }
        one[n] = 0;
        const char *cmd = skip(one);
        char *end = one + n;
        while (end > cmd && (end[-1] == ' ' || end[-1] == '\t')) *--end = 0;
        if (*cmd) {
            if (!command(c, cmd, out, cap, inProgram)) {
                c->lastError = 1;
                append(out, cap, "?");
                return ERR_COMMAND;
            }
            append(out, cap, ":");
        }
        n = 0;
        if (!*p) return OK;
    }
}

/* ---------- programs ---------- */

typedef struct { controller *c; char label[16]; } program_start;

static int is_label(const char *line, const char *label)
{
    char name[9];
    const char *p = line + 1;
    return line[0] == '#' && read_name(&p, name) && strcmp(name, label) == 0;
}

static void *program_thread(void *arg)
{
    program_start *start = arg;
    controller *c = start->c;
    pthread_mutex_lock(&lock);
    char *lines = strdup(c->program);
    int count = 0;
    char *line[4096];
    for (char *l = strtok(lines, "\n"); l && count < 4096; l = strtok(NULL, "\n"))
        line[count++] = l;
    int pc = 0;
    if (start->label[0]) {
        pc = count;
        for (int i = 0; i < count; i++)
            if (is_label(line[i], start->label)) { pc = i; break; }
    }
    while (pc < count && !c->programStop) {
        const char *l = skip(line[pc++]);
        if (l[0] == '#' || l[0] == '\'' || !strncmp(l, "REM", 3) || !strncmp(l, "NO", 2)) continue;
        if (!strncmp(l, "EN", 2)) break;
        if (!strncmp(l, "JP", 2)) {
            const char *target = skip(l + 2) + 1;
            char name[9];
            read_name(&target, name);
            for (int i = 0; i < count; i++)
                if (is_label(line[i], name)) { pc = i; break; }
            continue;
        }
        if (run(c, l, NULL, 0, 1) != OK) break;
    }
    c->programRunning = 0;
    if (c->eventMask & (1 << 13))
        post_all(c, 1152, 219, NULL);
    pthread_mutex_unlock(&lock);
    free(lines);
    free(start);
    return NULL;
}

static void start_program(controller *c, const char *label)
{
    program_start *start = calloc(1, sizeof *start);
    start->c = c;
    snprintf(start->label, sizeof start->label, "%s", label);
    c->programRunning = 1;
    c->programStop = 0;
    if (c->programStarted)  /* the last program has ended (programRunning is 0): only its thread is left */
        pthread_join(c->programThread, NULL);
    pthread_create(&c->programThread, NULL, program_thread, start);
    c->programStarted = 1;
}

/* Run when the library is unloaded: the ticker and the programs stop, and are waited for. */
static void __attribute__((destructor)) stop_threads(void)
{
    pthread_mutex_lock(&lock);
    stopping = 1;
    for (int i = 0; i < CONTROLLER_COUNT; i++)
        controllers[i].programStop = 1;
    pthread_mutex_unlock(&lock);
    if (tickerStarted)
        pthread_join(ticker, NULL);
    for (int i = 0; i < CONTROLLER_COUNT; i++)
        if (controllers[i].programStarted)
            pthread_join(controllers[i].programThread, NULL);
}

/* ---------- handles ---------- */

static controller *from_handle(int h)
{
    if (h < 1 || h > 32 || !handles[h - 1].used)
        return NULL;
    return &controllers[handles[h - 1].controller];
}

static int open_controller(unsigned short number, int threadId, int *hDmc)
{
    pthread_mutex_lock(&lock);
    controller *c = entry(number);
    int status = ERR_REGISTRY;
    for (int h = 0; c && h < 32; h++) {
        if (handles[h].used) continue;
        handles[h].used = 1;
        handles[h].controller = c - controllers;
        handles[h].threadId = threadId;
        *hDmc = h + 1;
        status = OK;
        break;
    }
    if (!tickerStarted) {
        pthread_create(&ticker, NULL, tick, NULL);
        tickerStarted = 1;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

int DMCOpen(unsigned short number, void *hwnd, int *hDmc) { return open_controller(number, 0, hDmc); }
int DMCOpen2(unsigned short number, int threadId, int *hDmc) { return open_controller(number, threadId, hDmc); }

int DMCClose(int h)
{
    pthread_mutex_lock(&lock);
    int status = ERR_HANDLE;
    if (from_handle(h)) {
        if (handles[h - 1].threadId && poster)
            poster(handles[h - 1].threadId, 1156, 0, 0);
        handles[h - 1].used = 0;
        status = OK;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

int DMCChangeInterruptNotification(int h, int threadId)
{
    pthread_mutex_lock(&lock);
    int status = from_handle(h) ? OK : ERR_HANDLE;
    if (status == OK)
        handles[h - 1].threadId = threadId;
    pthread_mutex_unlock(&lock);
    return status;
}

int DMCSetTimeout(int h, int timeout) { return from_handle(h) ? OK : ERR_HANDLE; }
int DMCClear(int h) { return from_handle(h) ? OK : ERR_HANDLE; }
int DMCDiagnosticsOff(int h) { return OK; }

static int reset(int h, int master)
{
    pthread_mutex_lock(&lock);
    controller *c = from_handle(h);
    if (c) {
        c->programStop = 1;
        for (int i = 0; i < c->narrays; i++) free(c->arrays[i].values);
        c->narrays = c->nvars = c->eventMask = c->lastError = 0;
        memset(c->axes, 0, sizeof c->axes);
        if (master) c->program[0] = 0;
    }
    pthread_mutex_unlock(&lock);
    return c ? OK : ERR_HANDLE;
}

int DMCReset(int h) { return reset(h, 0); }
int DMCMasterReset(int h) { return reset(h, 1); }

int DMCCommand(int h, const char *cmd, char *response, int cb)
{
    pthread_mutex_lock(&lock);
    controller *c = from_handle(h);
    response[0] = 0;
    int status = c ? run(c, cmd, response, cb, 0) : ERR_HANDLE;
    pthread_mutex_unlock(&lock);
    return status;
}

int DMCWriteData(int h, const char *data, int cb, int *written)
{
    char *text = strndup(data, cb), scratch[1024] = "";
    pthread_mutex_lock(&lock);
    controller *c = from_handle(h);
    int status = c ? run(c, text, scratch, sizeof scratch, 0) : ERR_HANDLE;
    pthread_mutex_unlock(&lock);
    *written = status == OK ? cb : 0;
    free(text);
    return status;
}

int DMCWaitForMotionComplete(int h, const char *axes, short dispatch)
{
    int chosen[AXES];
    if (!axis_list(axes ? axes : "", chosen))
        return ERR_ARGUMENT;
    for (int tries = 0; tries < 12000; tries++) {
        pthread_mutex_lock(&lock);
        controller *c = from_handle(h);
        int moving = 0;
        if (c) {
            update_axes(c);
            for (int i = 0; i < AXES; i++) moving |= chosen[i] && c->axes[i].moving;
        }
        pthread_mutex_unlock(&lock);
        if (!c) return ERR_HANDLE;
        if (!moving) return OK;
        usleep(5000);
    }
    return ERR_TIMEOUT;
}

/* ---------- programs and files ---------- */

static char *read_file(const char *name, long *size)
{
    FILE *f = name ? fopen(name, "rb") : NULL;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    *size = ftell(f);
    rewind(f);
    char *data = malloc(*size + 1);
    *size = (long)fread(data, 1, *size, f);
    data[*size] = 0;
    fclose(f);
    return data;
}

int DMCDownloadFromBuffer(int h, const char *buffer, const char *label)
{
    pthread_mutex_lock(&lock);
    controller *c = from_handle(h);
    int status = ERR_HANDLE;
    if (c && strlen(buffer) < sizeof c->program) {
        char text[sizeof c->program];
        int n = 0;
        for (const char *p = buffer; *p; p++)   /* lines end with \n here */
            if (*p != '\n' || (n > 0 && text[n - 1] != '\n'))
                text[n++] = *p == '\r' ? '\n' : *p;
        if (n > 0 && text[n - 1] != '\n' && n + 1 < (int)sizeof text)
            text[n++] = '\n';
        text[n] = 0;
        char *from = c->program;
        if (label && *label) {
            char key[20];
            snprintf(key, sizeof key, "%s%s", label[0] == '#' ? "" : "#", label);
            from = strstr(c->program, key);
            if (!from) from = c->program + strlen(c->program);
        }
        if ((from - c->program) + n < (long)sizeof c->program) {
            strcpy(from, text);
            status = OK;
        } else {
            status = ERR_ARGUMENT;
        }
    }
    pthread_mutex_unlock(&lock);
    return status;
}

int DMCDownloadFile(int h, const char *file, const char *label)
{
    long size;
    char *text = read_file(file, &size);
    if (!text) return ERR_FILE;
    int status = DMCDownloadFromBuffer(h, text, label);
    free(text);
    return status;
}

int DMCUploadFile(int h, const char *file)
{
    pthread_mutex_lock(&lock);
    controller *c = from_handle(h);
    FILE *f = c && file ? fopen(file, "w") : NULL;
    if (f) {
        for (const char *p = c->program; *p; p++)
            fputs(*p == '\n' ? "\r\n" : (char[]){ *p, 0 }, f);
        fclose(f);
    }
    pthread_mutex_unlock(&lock);
    return !c ? ERR_HANDLE : f ? OK : ERR_FILE;
}

int DMCSendFile(int h, const char *file)
{
    long size;
    char *text = read_file(file, &size), scratch[4096];
    if (!text) return ERR_FILE;
    int status = DMCCommand(h, text, scratch, sizeof scratch);
    free(text);
    return status;
}

int DMCDownloadFirmwareFile(int h, const char *file, short dialog)
{
    long size = 0;
    char *data = read_file(file, &size);
    int readable = data && size > 0;
    free(data);
    if (!from_handle(h)) return ERR_HANDLE;
    return readable ? DMCReset(h) : ERR_FILE;
}

/* Drops comments and blank lines and joins commands with ";" up to the width; a label starts a line. */
int DMCCompressFile(const char *in, const char *out, unsigned short width, unsigned short *lines)
{
    long size;
    char *text = read_file(in, &size);
    FILE *f = text ? fopen(out, "w") : NULL;
    if (!f) { free(text); return ERR_FILE; }
    char current[1024] = "";
    *lines = 0;
    for (char *l = strtok(text, "\r\n"); ; l = strtok(NULL, "\r\n")) {
        const char *cmd = l ? skip(l) : NULL;
        if (cmd && (!*cmd || *cmd == '\'' || !strncmp(cmd, "REM", 3) || !strncmp(cmd, "NO", 2))) continue;
        if (current[0] && (!cmd || *cmd == '#' || strlen(current) + strlen(cmd) + 1 > width)) {
            fprintf(f, "%s\r\n", current);
            (*lines)++;
            current[0] = 0;
        }
        if (!cmd) break;
        if (current[0]) strcat(current, ";");
        strncat(current, cmd, sizeof current - strlen(current) - 1);
    }
    fclose(f);
    free(text);
    return OK;
}

/* ---------- binary commands ---------- */

int DMCCommand_AsciiToBinary(int h, const char *ascii, int cb, uint8_t *binary, int cbBinary, int *length)
{
    int n = 0, start = 0;
    *length = 0;
    for (int i = 0; i <= cb; i++) {
        if (i < cb && ascii[i] != ';' && ascii[i] != '\r' && ascii[i] != '\n') continue;
        int len = i - start;
        if (len > 0) {
            if (len > 255 || n + 2 + len > cbBinary) return ERR_ARGUMENT;
            binary[n++] = 0x80;
            binary[n++] = (uint8_t)len;
            memcpy(binary + n, ascii + start, len);
            n += len;
        }
        start = i + 1;
    }
    *length = n;
    return OK;
}

int DMCCommand_BinaryToAscii(int h, const uint8_t *binary, int cb, char *ascii, int cbAscii, int *length)
{
    int n = 0;
    ascii[0] = 0;
    for (int i = 0; i < cb; ) {
        if (binary[i] != 0x80 || i + 2 > cb || i + 2 + binary[i + 1] > cb) return ERR_ARGUMENT;
        int len = binary[i + 1];
        if (n + len + 2 > cbAscii) return ERR_ARGUMENT;
        if (n) ascii[n++] = ';';
        memcpy(ascii + n, binary + i + 2, len);
        n += len;
        ascii[n] = 0;
        i += 2 + len;
    }
    *length = n;
    return OK;
}

int DMCBinaryCommand(int h, const uint8_t *binary, unsigned cb, char *response, unsigned cbResponse)
{
    char ascii[4096];
    int length;
    response[0] = 0;
    if (DMCCommand_BinaryToAscii(h, binary, cb, ascii, sizeof ascii, &length) != OK) return ERR_COMMAND;
    return DMCCommand(h, ascii, response, cbResponse);
}

static int convert_file(int h, const char *in, const char *out, int toBinary)
{
    long size;
    char *data = read_file(in, &size);
    FILE *f = data ? fopen(out, "wb") : NULL;
    if (!f) { free(data); return ERR_FILE; }
    char *result = malloc(size * 2 + 16);
    int length, status = toBinary
        ? DMCCommand_AsciiToBinary(h, data, size, (uint8_t *)result, size * 2 + 16, &length)
        : DMCCommand_BinaryToAscii(h, (uint8_t *)data, size, result, size * 2 + 16, &length);
    if (status == OK) fwrite(result, 1, length, f);
    fclose(f);
    free(data);
    free(result);
    return status;
}

int DMCFile_AsciiToBinary(int h, const char *in, const char *out) { return convert_file(h, in, out, 1); }
int DMCFile_BinaryToAscii(int h, const char *in, const char *out) { return convert_file(h, in, out, 0); }

int DMCSendBinaryFile(int h, const char *file)
{
    long size;
    char *data = read_file(file, &size), response[4096];
    if (!data) return ERR_FILE;
    int status = DMCBinaryCommand(h, (uint8_t *)data, size, response, sizeof response);
    free(data);
    return status;
}

/* The special conversion table: this stand-in's binary form has none, so only reading it matters. */
int DMCReadSpecialConversionFile(int h, const char *file)
{
    long size;
    char *data = read_file(file, &size);
    free(data);
    return data ? OK : ERR_FILE;
}

/* ---------- arrays ---------- */

int DMCArrayDownload(int h, const char *name, unsigned short first, unsigned short last, const char *data, int cb, int *written)
{
    pthread_mutex_lock(&lock);
    controller *c = from_handle(h);
    array *a = c ? find_array(c, name) : NULL;
    int status = !c ? ERR_HANDLE : ERR_COMMAND;
    *written = 0;
    if (a && first <= last && last < a->length) {
        const char *p = data;
        status = OK;
        for (int i = first; i <= last && *p; i++) {
            char *end;
            a->values[i] = strtod(p, &end);
            if (end == p) { status = ERR_COMMAND; break; }
            p = *end == ',' ? end + 1 : end;
        }
        *written = status == OK ? cb : 0;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

int DMCArrayUpload(int h, const char *name, unsigned short first, unsigned short last, char *data, int cb, int *returned, short comma)
{
    pthread_mutex_lock(&lock);
    controller *c = from_handle(h);
    array *a = c ? find_array(c, name) : NULL;
    int status = !c ? ERR_HANDLE : ERR_COMMAND;
    data[0] = 0;
    if (a && first <= last && last < a->length) {
        for (int i = first; i <= last; i++) {
            if (i > first) append(data, cb, comma ? "," : "\r\n");
            append_number(data, cb, a->values[i]);
        }
        status = OK;
    }
    *returned = (int)strlen(data);
    pthread_mutex_unlock(&lock);
    return status;
}
