/*
 * Each status is a distinct single bit, so one value can hold several statuses combined with
 * bitwise OR and tested with HasFlag or a mask.
 */
using System;

namespace GalvoZa.PccPlus.Core {
    [Flags]
    public enum JOB_STATUS {
        PAUSED = 0x00000001,
        ERROR = 0x00000002,
        DELETING = 0x00000004,
        SPOOLING = 0x00000008,
        PRINTING = 0x00000010,
        OFFLINE = 0x00000020,
        PAPEROUT = 0x00000040,
        PRINTED = 0x00000080,
        DELETED = 0x00000100,
        BLOCKED_DEVQ = 0x00000200,
        USER_INTERVENTION = 0x00000400,
        RESTART = 0x00000800
    }
}
