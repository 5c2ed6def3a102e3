/* 替身：Windows User32.dll 中 clsGround.excelKill 调用的 GetWindowThreadProcessId。
 * Excel 替身把它代表 Excel 进程的子进程号作为 Hwnd，这里按窗口句柄交回该进程号。
 * 编译为 libUser32.dll.so，Mono 按 DllImport("User32.dll") 在程序旁找到它。 */
#include <stdint.h>

int GetWindowThreadProcessId(intptr_t hwnd, int *id)
{
    *id = (int)hwnd;
    return 0;
}
