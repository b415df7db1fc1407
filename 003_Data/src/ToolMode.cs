/// <summary>
/// The groups below must keep their order because values are implicit; Select comes last and is
/// shared by both tool sets.
/// </summary>
public enum ToolMode
{
    //For forest generator
    PaintHeight,
    PaintNavWeight,
    PaintGroupID,
    
    //For level design tools
    PaintObject, 
    PaintMaterial,
    
    
    //Common
    Select
}
