/// <summary>
/// Base class of PayloadRecord.
/// </summary>
internal abstract class RecordBase
{
}
