/*
 * Keeps an NPC's tool matched to its skin: whenever the skin changes, the first default tool from
 * the pawn data is set and then equipped. The handler is attached on Initialize and detached on
 * return or destroy.
 */
using System;
using System.Linq;
using Pawns;

[Serializable]
public class NPCInventory : PawnInventory
{
    public override void OnReturn()
    {
        Pawn.OnSkinChange -= UpdateTool;
        base.OnReturn();
    }

    public override void Initialize(Pawn pawn)
    {
        base.Initialize(pawn);

        pawn.OnSkinChange += UpdateTool;
    }

    private void OnDestroy()
    {
        Pawn.OnSkinChange -= UpdateTool;
    }

    private void UpdateTool()
    {
        if (Pawn.Data.ToolsDefault.IsNullOrEmpty())
        {
            return;
        }

        ToolData defaultTool = Pawn.Data.ToolsDefault.FirstOrDefault();

        if (!defaultTool)
        {
            return;
        }

        SetTool(defaultTool, tool =>
        {
            EquipTool(tool.ToolData.Type, false);
        });
    }
}
