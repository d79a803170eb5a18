/*
 * Stand-in for GetExtendedTcpTable of the Windows DLL iphlpapi.dll, built as libiphlpapi.so,
 * which Mono loads for [DllImport("iphlpapi.dll")] from the folder of the calling assembly.
 * It serves the case the support tool asks for, the IPv4 table with owning process ids
 * (TCP_TABLE_OWNER_PID_ALL), from /proc/net/tcp, finding each socket's owner through
 * /proc/<pid>/fd. The table is a row count followed by 24-byte rows: state, local address,
 * local port, remote address, remote port, owning pid; addresses as stored (network order),
 * each port in network byte order in the first two bytes of its field.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define NO_ERROR 0
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INSUFFICIENT_BUFFER 122
#define AF_INET_VALUE 2
#define TCP_TABLE_OWNER_PID_ALL 5

typedef struct {
    uint32_t state;
    uint32_t localAddr;
    uint8_t localPort[4];
    uint32_t remoteAddr;
    uint8_t remotePort[4];
    uint32_t owningPid;
} row_t;

/* MIB_TCP_STATE values, indexed by the kernel's TCP state number. */
static const uint32_t mib_state[] = { 0, 5, 3, 4, 6, 7, 11, 1, 8, 9, 2, 10 };

/* Returns the pid whose open files include socket inode, or 0 when none is seen. */
static uint32_t owner_of(unsigned long inode)
{
    char want[64], path[600], link[64];
    uint32_t pid = 0;
    DIR *proc = opendir("/proc");
    struct dirent *p;

    snprintf(want, sizeof want, "socket:[%lu]", inode);
    while (pid == 0 && proc != NULL && (p = readdir(proc)) != NULL) {
        DIR *fds;
        struct dirent *f;
        if (p->d_name[0] < '0' || p->d_name[0] > '9')
            continue;
        snprintf(path, sizeof path, "/proc/%s/fd", p->d_name);
        if ((fds = opendir(path)) == NULL)
            continue;
        while ((f = readdir(fds)) != NULL) {
            ssize_t n;
            snprintf(path, sizeof path, "/proc/%s/fd/%s", p->d_name, f->d_name);
            n = readlink(path, link, sizeof link - 1);
            if (n > 0) {
                link[n] = '\0';
                if (strcmp(link, want) == 0) {
                    pid = (uint32_t)strtoul(p->d_name, NULL, 10);
                    break;
                }
            }
        }
        closedir(fds);
    }
    if (proc != NULL)
        closedir(proc);
    return pid;
}

static void put_port(uint8_t field[4], unsigned port)
{
    memset(field, 0, 4);
    field[0] = (uint8_t)(port >> 8);
    field[1] = (uint8_t)port;
}

/* Reads every socket of /proc/net/tcp into rows, looking up owners only when with_owner is set;
 * returns the count. */
static size_t read_rows(row_t **rows, int with_owner)
{
    FILE *in = fopen("/proc/net/tcp", "r");
    char line[512];
    size_t count = 0, cap = 0;
    *rows = NULL;
    if (in == NULL)
        return 0;
    if (fgets(line, sizeof line, in) == NULL) { /* header */
        fclose(in);
        return 0;
    }
    while (fgets(line, sizeof line, in) != NULL) {
        unsigned la, lp, ra, rp, st;
        unsigned long inode;
        row_t *r;
        if (sscanf(line, " %*d: %x:%x %x:%x %x %*x:%*x %*x:%*x %*x %*u %*d %lu",
                   &la, &lp, &ra, &rp, &st, &inode) != 6)
            continue;
        if (count == cap) {
            cap = cap ? cap * 2 : 64;
            *rows = realloc(*rows, cap * sizeof(row_t));
        }
        r = &(*rows)[count++];
        r->state = st < sizeof mib_state / sizeof mib_state[0] ? mib_state[st] : 0;
        r->localAddr = la;
        put_port(r->localPort, lp);
        r->remoteAddr = ra;
        put_port(r->remotePort, rp);
        r->owningPid = with_owner && inode != 0 ? owner_of(inode) : 0;
    }
    fclose(in);
    return count;
}

uint32_t GetExtendedTcpTable(void *table, int32_t *size, int32_t sort, int32_t af, int32_t cls, uint32_t reserved)
{
    row_t *rows;
    size_t count, needed;
    (void)sort;
    (void)reserved;
    if (af != AF_INET_VALUE || cls != TCP_TABLE_OWNER_PID_ALL)
        return ERROR_NOT_SUPPORTED;
    /* A size query needs only the count, so it skips the scan of /proc for owners. */
    count = read_rows(&rows, table != NULL);
    needed = sizeof(uint32_t) + count * sizeof(row_t);
    if (table == NULL || *size < (int32_t)needed) {
        *size = (int32_t)needed;
        free(rows);
        return ERROR_INSUFFICIENT_BUFFER;
    }
    *(uint32_t *)table = (uint32_t)count;
    memcpy((uint8_t *)table + sizeof(uint32_t), rows, count * sizeof(row_t));
    *size = (int32_t)needed;
    free(rows);
    return NO_ERROR;
}
