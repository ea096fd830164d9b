/*
 * Holds the enumerations for message boxes, text direction, icons, screen, lock and sensor states,
 * buttons, lock and sensor indexes, and delay steps. The three status enums use 0 for Unknown,
 * Lock and Sensor count from 0, and Button uses 0 for None.
 */
namespace PRL0HA216V2
{
    public enum MessageType
    {
        Alert = 0,
        Confirm = 1
    }
    public enum Direction
    {
        LTR = 0,
        RTL = 1
    }
    public enum MessageIcon
    {
        None = 0,
        Information = 1,
        Warning = 2,
        Question = 3,
        Error = 4
    }
    public enum ScreenStatus
    {
        Unknown = 0,
        Free = 1,
        Busy = 2
    }
    public enum LockStatus
    {
        Unknown = 0,
        Open = 1,
        Close = 2
    }
    public enum SensorStatus
    {
        Unknown = 0,
        Detect = 1,
        NotDetect = 2
    }
    public enum Button
    {
        None = 0,
        Button1 = 1,
        Button2 = 2,
        Button3 = 3,
        Button4 = 4,
        Button5 = 5,
        Button6 = 6,
        Button7 = 7,
        Button8 = 8
    }
    public enum Lock
    {
        Lock1 = 0,
        Lock2 = 1,
        Lock3 = 2,
        Lock4 = 3
    }
    public enum Sensor
    {
        Sensor1 = 0,
        Sensor2 = 1,
        Sensor3 = 2,
        Sensor4 = 3
    }
    /// <summary>
    /// Only ThreeSecond is set explicitly, and each later member counts up by one, so NineSecond
    /// equals 6.
    /// </summary>
    public enum Delay
    {
        ThreeSecond = 0x00,
        FourSecond,
        FiveSecond,
        SixSecond,
        SevenSecond,
        EightSecond,
        NineSecond
    }
}
