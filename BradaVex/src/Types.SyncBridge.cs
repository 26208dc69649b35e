// The native types of the sync bridge's exported functions.

/// <summary>
/// The stored value of a GCHandle, as the int at offset 4 of nogc_syncAPI holds it.
/// </summary>
internal struct GcRoot
{
    public int handle;
}

/// <summary>
/// One field of a record as the sync tool sees it, allocated with Module's new and released with
/// FreeField: the record's kind (the tool's numbering, see ToSellazaType), the record's ID, the
/// field's name, its code (SellazaFieldType) and its value, each text a null-terminated narrow string
/// of its own.
/// </summary>
internal unsafe struct SellazaAct7Field
{
    public int eEntityType;
    public sbyte* szUniqueId;
    public sbyte* szName;
    public int eFieldType;
    public sbyte* szValue;
}

/// <summary>
/// Windows' SYSTEMTIME.
/// </summary>
internal struct _SYSTEMTIME
{
    public ushort wYear;
    public ushort wMonth;
    public ushort wDayOfWeek;
    public ushort wDay;
    public ushort wHour;
    public ushort wMinute;
    public ushort wSecond;
    public ushort wMilliseconds;
}
