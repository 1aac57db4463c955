/// <summary>
/// page of the auto-regulation notice
/// </summary>
public enum Page
{
    one,
    two,
}
