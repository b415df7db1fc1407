/*
 * Stores the PlayerCanvas passed to its constructor and does nothing else.
 */
using UnityEngine;

namespace UI.PerPlayerUI
{
  public class InventoryModule
  {
    private readonly PlayerCanvas _playerCanvas;

    public InventoryModule(PlayerCanvas playerCanvas)
    {
      this._playerCanvas = playerCanvas;
    }
  }
}
