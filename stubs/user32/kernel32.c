/* Stand-in for the Windows kernel32.dll call that ZaldeNo.Skype makes (Sleep), built as
 * libkernel32.so for Mono. */
#include <sched.h>
#include <time.h>

void Sleep(unsigned int milliseconds)
{
    struct timespec wait;
    if (milliseconds == 0) {
        sched_yield();
        return;
    }
    wait.tv_sec = milliseconds / 1000;
    wait.tv_nsec = (milliseconds % 1000) * 1000000L;
    nanosleep(&wait, NULL);
}
