/// <summary>Where a building's upgrade table comes from.</summary>
public enum UpgradeInfoProviderType
{
    File
}
