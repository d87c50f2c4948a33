/*
 * Stand-in for Windows' setupapi.dll, built to libsetupapi.so, which Mono loads for
 * DllImport("setupapi.dll"). It is not the real device manager: it holds only the six functions
 * that SetupDi imports, and its disk drives are the lines of the text file named by the
 * environment variable SETUPAPI_DEVICES, each "enabled" or "disabled", a tab, the friendly name.
 * A disabled disk stays present; SetupDiChangeState rewrites its line.
 */
#include <errno.h>
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_INVALID_DATA 13
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_INVALID_USER_BUFFER 1784
#define SPDRP_FRIENDLYNAME 12
#define DIF_PROPERTYCHANGE 18
#define DICS_ENABLE 1
#define DICS_DISABLE 2
#define REG_SZ 1
#define MAX_DISKS 64
#define MAX_LINE 512

/* ディスクドライブのクラスID {4D36E967-E325-11CE-BFC1-08002BE10318} です。 */
static const unsigned char diskDriveGuid[16] = {
  0x67, 0xE9, 0x36, 0x4D, 0x25, 0xE3, 0xCE, 0x11, 0xBF, 0xC1, 0x08, 0x00, 0x2B, 0xE1, 0x03, 0x18
};

typedef struct {
  uint32_t cbSize;
  unsigned char classGuid[16];
  uint32_t devInst;
  uintptr_t reserved;
} SP_DEVINFO_DATA;

typedef struct {
  uint32_t cbSize;
  uint32_t InstallFunction;
  uint32_t StateChange;
  uint32_t Scope;
  uint32_t HwProfile;
} SP_PROPCHANGE_PARAMS;

/* デバイス情報リストです。ファイルから読んだディスクと、登録された状態変更を持ちます。 */
typedef struct {
  int count;
  int enabled[MAX_DISKS];
  uint32_t stateChange[MAX_DISKS];
  char name[MAX_DISKS][MAX_LINE];
} DeviceList;

/* 失敗を返します。MonoはerrnoをGetLastWin32Errorとして読みます。 */
static int fail(int error)
{
  errno = error;
  return 0;
}

/* 指定クラスのデバイス一覧をファイルから作成します。 */
void *SetupDiGetClassDevsW(const unsigned char *ClassGuid, const uint16_t *Enumerator, void *parent,
  uint32_t flags)
{
  DeviceList *list = calloc(1, sizeof(DeviceList));
  const char *path = getenv("SETUPAPI_DEVICES");
  FILE *file = path != NULL && memcmp(ClassGuid, diskDriveGuid, 16) == 0 ? fopen(path, "r") : NULL;
  char line[MAX_LINE];
  char *tab;

  while (file != NULL && list->count < MAX_DISKS && fgets(line, sizeof(line), file) != NULL)
  {
    line[strcspn(line, "\r\n")] = '\0';
    tab = strchr(line, '\t');
    if (tab == NULL)
      continue;
    *tab = '\0';
    list->enabled[list->count] = strcmp(line, "enabled") == 0;
    strcpy(list->name[list->count], tab + 1);
    list->count++;
  }
  if (file != NULL)
    fclose(file);
  return list;
}

/* デバイス情報リストを破棄します。 */
int SetupDiDestroyDeviceInfoList(void *handle)
{
  free(handle);
  return 1;
}

/* 指定位置のデバイス情報を返します。 */
int SetupDiEnumDeviceInfo(DeviceList *list, uint32_t memberIndex, SP_DEVINFO_DATA *data)
{
  if (data->cbSize != sizeof(SP_DEVINFO_DATA))
    return fail(ERROR_INVALID_USER_BUFFER);
  if (memberIndex >= (uint32_t)list->count)
    return fail(ERROR_NO_MORE_ITEMS);
  memcpy(data->classGuid, diskDriveGuid, 16);
  data->devInst = memberIndex;
  return 1;
}

/* フレンドリ名をNUL終端付きのUTF-16で返します。 */
int SetupDiGetDeviceRegistryPropertyW(DeviceList *list, SP_DEVINFO_DATA *data, uint32_t property,
  uint32_t *regDataType, char *buffer, uint32_t bufferSize, uint32_t *requiredSize)
{
  char utf16[MAX_LINE * 4];
  char *in = list->name[data->devInst];
  char *out = utf16;
  size_t inLeft = strlen(in) + 1;
  size_t outLeft = sizeof(utf16);
  iconv_t cd;

  if (property != SPDRP_FRIENDLYNAME)
    return fail(ERROR_INVALID_DATA);
  cd = iconv_open("UTF-16LE", "UTF-8");
  iconv(cd, &in, &inLeft, &out, &outLeft);
  iconv_close(cd);
  *regDataType = REG_SZ;
  *requiredSize = (uint32_t)(out - utf16);
  if (*requiredSize > bufferSize)
    return fail(ERROR_INSUFFICIENT_BUFFER);
  memcpy(buffer, utf16, *requiredSize);
  return 1;
}

/* デバイスにプロパティ変更のパラメータを登録します。 */
int SetupDiSetClassInstallParams(DeviceList *list, SP_DEVINFO_DATA *data,
  SP_PROPCHANGE_PARAMS *params, uint32_t size)
{
  if (size != sizeof(SP_PROPCHANGE_PARAMS) || params->cbSize != 8
    || params->InstallFunction != DIF_PROPERTYCHANGE)
    return fail(ERROR_INVALID_PARAMETER);
  list->stateChange[data->devInst] = params->StateChange;
  return 1;
}

/* 登録されたパラメータでデバイスを有効化／無効化し、ファイルを書き直します。 */
int SetupDiChangeState(DeviceList *list, SP_DEVINFO_DATA *data)
{
  uint32_t change = list->stateChange[data->devInst];
  FILE *file;
  int i;

  if (change != DICS_ENABLE && change != DICS_DISABLE)
    return fail(ERROR_INVALID_PARAMETER);
  file = fopen(getenv("SETUPAPI_DEVICES"), "w");
  if (file == NULL)
    return 0;
  list->enabled[data->devInst] = change == DICS_ENABLE;
  for (i = 0; i < list->count; i++)
    fprintf(file, "%s\t%s\n", list->enabled[i] ? "enabled" : "disabled", list->name[i]);
  return fclose(file) == 0;
}
