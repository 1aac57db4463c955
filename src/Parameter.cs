/// <summary>
/// Parameters of a service message: the app type, the lens spacing (IPD) in mm.
/// </summary>
public class Parameter
{
    public int appType;

    public double ipd;
}
