/// <summary>
/// The shape of a level's walkable surface. Only Flat levels use world up; every other level is a
/// planet whose up is the direction from its centre. Default and Ground name that spherical surface
/// too, so they share Sphere's value, which is also the zero value of an unset field.
/// </summary>
public enum LevelSurfaceType
{
    Sphere,
    Flat,
    Default = Sphere,
    Ground = Sphere
}
