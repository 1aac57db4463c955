/// <summary>
/// One message to or from the local service, sent as one JSON line.
/// </summary>
public class ProtoClass
{
    public string message;

    public bool ready;

    public Parameter parameter;
}
