/*
 * Stand-in for the native coefficient store (gdatabaseimp.dll) that CoefFileOperate reaches by
 * DllImport, written from its callers over SQLite: only the entry points CoefFileOperate calls.
 * One store is open at a time. A path is a SQLite file, with '\' taken as '/'. The password is not
 * checked: the stand-in does not encrypt.
 *
 * Tables: screen(cols, rows, cabinet_num, db_type), one row; layers(idx, gray), the gray levels;
 * pixels(kind, col, row, data), kind 'common', 'multilayer' or 'lowgray'; and
 * cabinets(name, col, row, coef_type, data), col and row counted within the cabinet. data holds
 * one pixel's bytes. A region is inclusive: begin..end column and row.
 *
 * openDataBase and creatDataBase return 1 on success and 0 on failure; the other calls return 0
 * on success or one of these failure codes, and hand back no buffer on failure:
 *   1  no store is open
 *   2  the store does not hold what is asked for (screen info, multi-layer or low-gray data, the
 *      named cabinet)
 *   3  the region does not lie on the screen, or within the cabinet's stored extent
 *   4  the data length does not fit the region
 *   5  SQLite reported an error
 * Buffers handed back are allocated with malloc; the caller frees them.
 */
#include <sqlite3.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define ERR_NOT_OPEN 1
#define ERR_NO_DATA 2
#define ERR_REGION 3
#define ERR_LENGTH 4
#define ERR_SQL 5

/* Eight ushort a pixel for the common (chroma) coefficients. */
#define COMMON_SIZE 16

static const char *SCHEMA =
    "CREATE TABLE screen(cols INTEGER, rows INTEGER, cabinet_num INTEGER, db_type INTEGER);"
    "CREATE TABLE layers(idx INTEGER PRIMARY KEY, gray INTEGER);"
    "CREATE TABLE pixels(kind TEXT, col INTEGER, row INTEGER, data BLOB, PRIMARY KEY(kind, col, row));"
    "CREATE TABLE cabinets(name TEXT, col INTEGER, row INTEGER, coef_type INTEGER, data BLOB,"
    " PRIMARY KEY(name, col, row));";

static const char *PIXELS_IN_REGION =
    "SELECT col, row, data FROM pixels WHERE kind = ?1 AND col BETWEEN ?2 AND ?4 AND row BETWEEN ?3 AND ?5";
static const char *CABINET_IN_REGION =
    "SELECT col, row, data FROM cabinets WHERE name = ?1 AND col BETWEEN ?2 AND ?4 AND row BETWEEN ?3 AND ?5";

static sqlite3 *db;

static char *unix_path(const char *path)
{
    char *p = strdup(path), *c;
    for (c = p; *c; c++)
        if (*c == '\\') *c = '/';
    return p;
}

/* Opens the file as a store; NULL when it can't be opened or is not a store. */
static sqlite3 *open_store(const char *path, int flags)
{
    sqlite3 *s = NULL;
    sqlite3_stmt *st = NULL;
    char *p = unix_path(path);
    int ok = sqlite3_open_v2(p, &s, flags, NULL) == SQLITE_OK
        && sqlite3_prepare_v2(s, "SELECT 1 FROM screen", -1, &st, NULL) == SQLITE_OK;
    sqlite3_finalize(st);
    free(p);
    if (ok) return s;
    sqlite3_close(s);
    return NULL;
}

static sqlite3_stmt *prepare(const char *sql)
{
    sqlite3_stmt *st = NULL;
    sqlite3_prepare_v2(db, sql, -1, &st, NULL);
    return st;
}

/* Ends the transaction that a write began: commits on success, else rolls back. */
static int finish(int rc)
{
    sqlite3_exec(db, rc ? "ROLLBACK" : "COMMIT", NULL, NULL, NULL);
    return rc;
}

/* The byte size of one pixel's data of that kind, or 0 when the store holds none. */
static int pixel_size(const char *kind)
{
    sqlite3_stmt *st = db ? prepare("SELECT length(data) FROM pixels WHERE kind = ?1 LIMIT 1") : NULL;
    int size = 0;
    if (!st) return 0;
    sqlite3_bind_text(st, 1, kind, -1, SQLITE_STATIC);
    if (sqlite3_step(st) == SQLITE_ROW) size = sqlite3_column_int(st, 0);
    sqlite3_finalize(st);
    return size;
}

static int check_region(const int *bc, const int *br, const int *ec, const int *er, int cols, int rows, int *w, int *h)
{
    if (*bc < 0 || *br < 0 || *bc > *ec || *br > *er || *ec >= cols || *er >= rows) return ERR_REGION;
    *w = *ec - *bc + 1;
    *h = *er - *br + 1;
    return 0;
}

void dataBaseClose(void)
{
    sqlite3_close(db);
    db = NULL;
}

int openDataBase(const char *passWord, const char *dirPath)
{
    (void)passWord;
    dataBaseClose();
    db = open_store(dirPath, SQLITE_OPEN_READWRITE);
    return db != NULL;
}

int creatDataBase(const char *orgDbPath, const char *tarDir, int *dbType)
{
    sqlite3 *org = NULL;
    char *tar;
    int ok;
    (void)dbType;
    dataBaseClose();
    if (orgDbPath && *orgDbPath && !(org = open_store(orgDbPath, SQLITE_OPEN_READONLY))) return 0;
    tar = unix_path(tarDir);
    unlink(tar);
    ok = sqlite3_open_v2(tar, &db, SQLITE_OPEN_READWRITE | SQLITE_OPEN_CREATE, NULL) == SQLITE_OK;
    free(tar);
    if (ok && org) {
        sqlite3_backup *copy = sqlite3_backup_init(db, "main", org, "main");
        ok = copy && sqlite3_backup_step(copy, -1) == SQLITE_DONE;
        sqlite3_backup_finish(copy);
    } else if (ok) {
        ok = sqlite3_exec(db, SCHEMA, NULL, NULL, NULL) == SQLITE_OK;
    }
    sqlite3_close(org);
    if (!ok) dataBaseClose();
    return ok;
}

int readScreenInfo(int *pixelCols, int *pixelRows, int *cabinetNum, int *dbType)
{
    sqlite3_stmt *st;
    int rc;
    if (!db) return ERR_NOT_OPEN;
    if (!(st = prepare("SELECT cols, rows, cabinet_num, db_type FROM screen"))) return ERR_SQL;
    rc = sqlite3_step(st);
    if (rc == SQLITE_ROW) {
        *pixelCols = sqlite3_column_int(st, 0);
        *pixelRows = sqlite3_column_int(st, 1);
        *cabinetNum = sqlite3_column_int(st, 2);
        *dbType = sqlite3_column_int(st, 3);
    }
    sqlite3_finalize(st);
    return rc == SQLITE_ROW ? 0 : rc == SQLITE_DONE ? ERR_NO_DATA : ERR_SQL;
}

int writeScreenInfo(int *pixelCols, int *pixelRows, int *cabinetNum, int *dbType)
{
    sqlite3_stmt *st;
    int rc;
    if (!db) return ERR_NOT_OPEN;
    sqlite3_exec(db, "BEGIN", NULL, NULL, NULL);
    if (sqlite3_exec(db, "DELETE FROM screen", NULL, NULL, NULL) != SQLITE_OK
        || !(st = prepare("INSERT INTO screen(cols, rows, cabinet_num, db_type) VALUES (?1, ?2, ?3, ?4)")))
        return finish(ERR_SQL);
    sqlite3_bind_int(st, 1, *pixelCols);
    sqlite3_bind_int(st, 2, *pixelRows);
    sqlite3_bind_int(st, 3, *cabinetNum);
    sqlite3_bind_int(st, 4, *dbType);
    rc = sqlite3_step(st) == SQLITE_DONE ? 0 : ERR_SQL;
    sqlite3_finalize(st);
    return finish(rc);
}

/* 0 when the region lies on the screen, with its width and height; else a failure code. */
static int screen_region(const int *bc, const int *br, const int *ec, const int *er, int *w, int *h)
{
    int cols, rows, cabinetNum, dbType;
    int rc = readScreenInfo(&cols, &rows, &cabinetNum, &dbType);
    return rc ? rc : check_region(bc, br, ec, er, cols, rows, w, h);
}

/* Reads the region row by row, size bytes a pixel with zeros where nothing is stored, from a query
 * that selects col, row and data for the key ?1 within the columns ?2..?4 and rows ?3..?5. */
static int read_region(const char *sql, const char *key, int bc, int br, int w, int h, int size, void **out, int *len)
{
    sqlite3_stmt *st = prepare(sql);
    unsigned char *buf;
    int rc;
    if (!st) return ERR_SQL;
    buf = calloc((size_t)w * h, size);
    sqlite3_bind_text(st, 1, key, -1, SQLITE_TRANSIENT);
    sqlite3_bind_int(st, 2, bc);
    sqlite3_bind_int(st, 3, br);
    sqlite3_bind_int(st, 4, bc + w - 1);
    sqlite3_bind_int(st, 5, br + h - 1);
    while ((rc = sqlite3_step(st)) == SQLITE_ROW) {
        const void *data = sqlite3_column_blob(st, 2);
        int n = sqlite3_column_bytes(st, 2);
        size_t at = ((size_t)(sqlite3_column_int(st, 1) - br) * w + (sqlite3_column_int(st, 0) - bc)) * size;
        memcpy(buf + at, data, n < size ? n : size);
    }
    sqlite3_finalize(st);
    if (rc != SQLITE_DONE) {
        free(buf);
        return ERR_SQL;
    }
    *out = buf;
    *len = w * h * size;
    return 0;
}

/* Reads a screen region of that kind; size 0 takes the size a pixel that the store holds. */
static int read_pixels(const char *kind, int size, const int *bc, const int *br, const int *ec, const int *er, void **out, int *len)
{
    int w, h, rc = screen_region(bc, br, ec, er, &w, &h);
    if (rc) return rc;
    if (!size && !(size = pixel_size(kind))) return ERR_NO_DATA;
    return read_region(PIXELS_IN_REGION, kind, *bc, *br, w, h, size, out, len);
}

/* Stores the region's pixels of that kind, size bytes each, inside the caller's transaction. */
static int write_pixels(const char *kind, int bc, int br, int w, int h, const unsigned char *data, int size)
{
    sqlite3_stmt *st = prepare("INSERT OR REPLACE INTO pixels(kind, col, row, data) VALUES (?1, ?2, ?3, ?4)");
    int r, c, rc = 0;
    if (!st) return ERR_SQL;
    sqlite3_bind_text(st, 1, kind, -1, SQLITE_STATIC);
    for (r = 0; r < h && !rc; r++)
        for (c = 0; c < w && !rc; c++) {
            sqlite3_bind_int(st, 2, bc + c);
            sqlite3_bind_int(st, 3, br + r);
            sqlite3_bind_blob(st, 4, data + ((size_t)r * w + c) * size, size, SQLITE_STATIC);
            rc = sqlite3_step(st) == SQLITE_DONE ? 0 : ERR_SQL;
            sqlite3_reset(st);
        }
    sqlite3_finalize(st);
    return rc;
}

int getDataBaseCoefSaveType(void)
{
    return pixel_size("multilayer") ? 1 : pixel_size("lowgray") ? 2 : 0;
}

int writeCoefficients(int *begPixCol, int *begPixRow, int *endPixCol, int *endPixRow, unsigned short *arrayData, int *dataLen)
{
    int w, h, rc = screen_region(begPixCol, begPixRow, endPixCol, endPixRow, &w, &h);
    if (rc) return rc;
    if (*dataLen != w * h * COMMON_SIZE) return ERR_LENGTH;
    sqlite3_exec(db, "BEGIN", NULL, NULL, NULL);
    return finish(write_pixels("common", *begPixCol, *begPixRow, w, h, (const unsigned char *)arrayData, COMMON_SIZE));
}

int readCoefficients(int *begPixCol, int *begPixRow, int *endPixCol, int *endPixRow, void **arrayData, int *dataLen)
{
    return read_pixels("common", COMMON_SIZE, begPixCol, begPixRow, endPixCol, endPixRow, arrayData, dataLen);
}

int getMultiLayerSize(void)
{
    sqlite3_stmt *st = db ? prepare("SELECT count(*) FROM layers") : NULL;
    int n = 0;
    if (st && sqlite3_step(st) == SQLITE_ROW) n = sqlite3_column_int(st, 0);
    sqlite3_finalize(st);
    return n;
}

int writeMultiLayerCoefficients(int *begPixCol, int *begPixRow, int *endPixCol, int *endPixRow, unsigned char *coefs, int *dataLen, unsigned int *layerList, int *layerLen)
{
    sqlite3_stmt *st = NULL;
    int w, h, size, held, i, rc = screen_region(begPixCol, begPixRow, endPixCol, endPixRow, &w, &h);
    if (rc) return rc;
    size = *dataLen / (w * h);
    held = pixel_size("multilayer");
    if (!size || *dataLen % (w * h) || (held && held != size)) return ERR_LENGTH;
    sqlite3_exec(db, "BEGIN", NULL, NULL, NULL);
    rc = write_pixels("multilayer", *begPixCol, *begPixRow, w, h, coefs, size);
    if (!rc && (sqlite3_exec(db, "DELETE FROM layers", NULL, NULL, NULL) != SQLITE_OK
                || !(st = prepare("INSERT INTO layers(idx, gray) VALUES (?1, ?2)"))))
        rc = ERR_SQL;
    for (i = 0; !rc && i < *layerLen / 4; i++) {
        sqlite3_bind_int(st, 1, i);
        sqlite3_bind_int64(st, 2, layerList[i]);
        rc = sqlite3_step(st) == SQLITE_DONE ? 0 : ERR_SQL;
        sqlite3_reset(st);
    }
    sqlite3_finalize(st);
    return finish(rc);
}

int readMultiLayerCoefficients(int *begPixCol, int *begPixRow, int *endPixCol, int *endPixRow, void **coefs, int *dataLen, void **layerList, int *layerLen, void **grayIntervalList, int *IntervalLen)
{
    sqlite3_stmt *st;
    unsigned int *grays;
    unsigned char *intervals;
    int n, i, rc = read_pixels("multilayer", 0, begPixCol, begPixRow, endPixCol, endPixRow, coefs, dataLen);
    if (rc) return rc;
    n = getMultiLayerSize();
    if (!(st = prepare("SELECT gray FROM layers ORDER BY idx"))) {
        free(*coefs);
        return ERR_SQL;
    }
    grays = calloc(n + 1, sizeof *grays);
    intervals = calloc(n + 1, 1);
    for (i = 0; i < n && sqlite3_step(st) == SQLITE_ROW; i++) {
        grays[i] = (unsigned int)sqlite3_column_int64(st, 0);
        intervals[i] = (unsigned char)(grays[i] - (i ? grays[i - 1] : 0));
    }
    sqlite3_finalize(st);
    *layerList = grays;
    *layerLen = 4 * n;
    *grayIntervalList = intervals;
    *IntervalLen = n;
    return 0;
}

int readLowGrayCoefficients(int *begPixCol, int *begPixRow, int *endPixCol, int *endPixRow, void **arrayData, int *dataLen)
{
    return read_pixels("lowgray", 0, begPixCol, begPixRow, endPixCol, endPixRow, arrayData, dataLen);
}

int readCabinetCoefficients(const char *cabinetName, int *begPixCol, int *begPixRow, int *endPixCol, int *endPixRow, void **arrayData, int *dataLen, int *coefType)
{
    sqlite3_stmt *st;
    int cols = 0, rows = 0, size = 0, type = 0, w, h, rc;
    if (!db) return ERR_NOT_OPEN;
    if (!(st = prepare("SELECT max(col) + 1, max(row) + 1, max(length(data)), min(coef_type) FROM cabinets WHERE name = ?1")))
        return ERR_SQL;
    sqlite3_bind_text(st, 1, cabinetName, -1, SQLITE_TRANSIENT);
    if (sqlite3_step(st) == SQLITE_ROW) {
        cols = sqlite3_column_int(st, 0);
        rows = sqlite3_column_int(st, 1);
        size = sqlite3_column_int(st, 2);
        type = sqlite3_column_int(st, 3);
    }
    sqlite3_finalize(st);
    if (!size) return ERR_NO_DATA;
    if ((rc = check_region(begPixCol, begPixRow, endPixCol, endPixRow, cols, rows, &w, &h))) return rc;
    if ((rc = read_region(CABINET_IN_REGION, cabinetName, *begPixCol, *begPixRow, w, h, size, arrayData, dataLen))) return rc;
    *coefType = type;
    return 0;
}
