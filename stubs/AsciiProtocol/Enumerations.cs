// Replacement of the reader vendor's ASCII protocol library: the parameter enumerations, error codes and the Gen2 lock payload.
using System;

namespace TechnologySolutions.Rfid.AsciiProtocol
{
    // Where callers spell a value two ways, the second spelling is an alias of the same value.

    public enum TriState
    {
        Yes,
        No,
        YES = Yes,
        NO = No
    }

    /// <summary>
    /// Gen2 memory banks (the value is the bank number)
    /// </summary>
    public enum Databank
    {
        Reserved = 0,
        ElectronicProductCode = 1,
        TransponderIdentifier = 2,
        UserMemory = 3,
        RESERVED = Reserved,
        EPC = ElectronicProductCode,
        TID = TransponderIdentifier
    }

    /// <summary>
    /// Gen2 session of the query (the value is the session number)
    /// </summary>
    public enum QuerySession
    {
        S0 = 0,
        Session2 = 2
    }

    /// <summary>
    /// Which tags take part in the query by their SL flag
    /// </summary>
    public enum QuerySelect
    {
        AllTags = 0,
        SL_ALL = AllTags
    }

    /// <summary>
    /// The inventoried flag value (A or B) that the query asks for
    /// </summary>
    public enum QueryTarget
    {
        TargetA = 0,
        B = 1
    }

    /// <summary>
    /// Gen2 Select action codes: what happens to the target flag of the tags the mask matches and of
    /// the others ("assert" sets an inventoried flag to A, "deassert" to B)
    /// </summary>
    public enum SelectAction
    {
        /// <summary>Matching: assert; not matching: deassert (action 0)</summary>
        InventoriedNoA = 0,
        /// <summary>Matching: deassert; not matching: assert (action 4)</summary>
        REVERSE_NOT_SL_IF_MATCH_DEASSERT_SL_IF_NOT = 4
    }

    /// <summary>
    /// The flag a Select acts on (the value is the session number of the inventoried flag)
    /// </summary>
    public enum SelectTarget
    {
        S0 = 0,
        Session_2 = 2
    }

    /// <summary>
    /// What the trigger does by itself when pressed
    /// </summary>
    public enum SwitchAction
    {
        NONE = 0
    }

    public enum SwitchState
    {
        Off,
        ShortPress,
        DoublePress
    }

    /// <summary>
    /// Buzzer tone (the value is the frequency in Hz)
    /// </summary>
    public enum BuzzerTone
    {
        B_2093 = 2093,
        B_2637 = 2637,
        B_3136 = 3136
    }

    /// <summary>
    /// Alert duration (the value is in milliseconds)
    /// </summary>
    public enum AlertDuration
    {
        TIMES_6_OF_10_MS = 60,
        TIMES_10_OF_10_MS = 100
    }

    /// <summary>
    /// Gen2 lock action bits of a memory bank (pwd-write, permalock)
    /// </summary>
    public enum MemoryBankRestriction
    {
        Unlock = 0,
        Lock = 2,
        Permalock = 3
    }

    /// <summary>
    /// Gen2 lock action bits of a password (pwd-read/write, permalock)
    /// </summary>
    public enum PasswordRestriction
    {
        Unlock = 0,
        Lock = 2
    }

    /// <summary>
    /// Error codes a tag backscatters (Gen2 values)
    /// </summary>
    public enum TransponderBackscatterErrorCode
    {
        MemoryOverrun = 0x03,
        MemoryLocked = 0x04
    }

    /// <summary>
    /// Errors the reader meets while accessing a tag
    /// </summary>
    public enum TransponderAccessErrorCode
    {
        InvalidPassword = 1
    }

    public static class ErrorCodeExtensions
    {
        public static string Description(this TransponderBackscatterErrorCode? code)
        {
            switch (code)
            {
                case TransponderBackscatterErrorCode.MemoryOverrun:
                    return "Memory overrun: the data does not fit the memory bank";
                case TransponderBackscatterErrorCode.MemoryLocked:
                    return "Memory locked: the tag memory is locked or permalocked";
                default:
                    return code?.ToString();
            }
        }

        public static string Description(this TransponderAccessErrorCode? code)
        {
            return code == TransponderAccessErrorCode.InvalidPassword ? "Access denied: wrong access password" : code?.ToString();
        }
    }

    /// <summary>
    /// The 20 bit payload of a Gen2 Lock command: 10 mask bits then 10 action bits, two bits each for
    /// the kill password, access password, EPC, TID and User memory (in that order from the top).
    /// A restriction left null is not changed (its mask bits stay clear).
    /// </summary>
    public class LockPayload
    {
        public PasswordRestriction? KillPasswordRestriction { get; set; }
        public PasswordRestriction? AccessPasswordRestriction { get; set; }
        public MemoryBankRestriction? EpcMemoryBankRestriction { get; set; }

        /// <summary>
        /// The payload as five hex digits
        /// </summary>
        public string Payload
        {
            get
            {
                int payload = 0;
                payload |= Field(4, (int?)KillPasswordRestriction);
                payload |= Field(3, (int?)AccessPasswordRestriction);
                payload |= Field(2, (int?)EpcMemoryBankRestriction);
                return payload.ToString("X5");
            }
        }

        /// <summary>
        /// Mask and action bits of the field at position (4 = kill password ... 0 = user memory)
        /// </summary>
        private static int Field(int position, int? action)
        {
            if (!action.HasValue)
            {
                return 0;
            }
            return (3 << (10 + 2 * position)) | (action.Value << (2 * position));
        }
    }
}
