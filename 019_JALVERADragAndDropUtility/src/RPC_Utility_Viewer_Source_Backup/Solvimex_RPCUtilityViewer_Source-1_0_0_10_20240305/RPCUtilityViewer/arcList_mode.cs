/// <summary>
/// Three numbered modes: none is 0, read 1, write 2.
/// </summary>
internal enum arcList_mode
{
    arc_none = 0,
    arc_read = 1,
    arc_write = 2,
}
