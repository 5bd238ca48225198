/// <summary>
/// Names three landform kinds as a serializable enum, valued zero to two.
/// </summary>
[System.Serializable]
public enum FeatureType
{
    Mountains,
    Hills,
    Plateaus
}
