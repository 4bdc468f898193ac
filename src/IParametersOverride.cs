/// <summary>Settings that the downloaded balance parameters can override, and that can be written back to them.</summary>
public interface IParametersOverride
{
    void ApplyOverride();
    void SaveCurrentState();
}
