/// <summary>
/// Temporary
/// </summary>
public class TestSmartMoveEvent
{
}
