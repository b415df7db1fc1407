/*
 * A UI slot that shows one player effect. Initialize stores the player and hides the graphics.
 * SetEffect binds an effect and subscribes to the player's removal event. Show loads the icon and
 * turns the graphics on. While an effect is bound, Update refreshes the countdown text each frame.
 * When the matching effect is removed, the slot unsubscribes, clears the binding and deactivates
 * its object. Initialize must run before SetEffect, because SetEffect reads _player.
 */
using Data;
using Data.Repositories.EffectRepository;
using Data.Repositories.EffectRepository.Effects.Entities;
using Data.Repositories.EffectUIRepository;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuffUI : MonoBehaviour
{
    [SerializeField] private Image icon;
    [SerializeField] private TextMeshProUGUI timerText;
    [SerializeField] private Graphic[] graphics;

    private Player _player;
    private EffectEntity _effectEntity;
    private bool effectSet = false;

    public string ID => _effectEntity.Id;
    public bool EffectSet => effectSet;

    public void Initialize(Player player)
    {
        _player = player;

        HideVisual();
    }

    public void SetEffect(EffectEntity effectEntity)
    {
        // A slot that is already bound ignores further effects, so the first effect stays until it
        // is removed.
        if (effectSet)
            return;

        _player.Effects.OnEffectRemoved += EffectRemoved;
        _effectEntity = effectEntity;
        effectSet = true;
    }

    public void Show()
    {
        SetVisual();
    }

    private void EffectRemoved(EffectEntity effectEntity, EffectApplicationContext applicationContext)
    {
        // Every subscribed slot receives removal events for all effects, and only the slot whose
        // Id matches resets itself.
        if (effectEntity.Id != _effectEntity.Id)
            return;

        _player.Effects.OnEffectRemoved -= EffectRemoved;
        _effectEntity = null;
        effectSet = false;
        HideVisual();
        SetActive(false);
    }

    public void SetVisual()
    {
        // The sprite arrives through nested callbacks, so the icon may change after the timer text
        // and graphics are already shown.
        AssetManager.I.Assets.EffectUIRepository.Get(_effectEntity.Id, (IEffectUIEntity effectUI) =>
        {
            effectUI.GetSprite((Sprite sprite) =>
            {
                icon.sprite = sprite;
            });
        });
        timerText.text = _effectEntity.CurentLifeTime.FloatToTime();
        ShowVisual();
    }

    private void Update()
    {
        if (!effectSet)
            return;

        timerText.text = _effectEntity.CurentLifeTime.FloatToTime();
    }

    private void ShowVisual()
    {
        foreach(Graphic graphic in graphics)
        {
            graphic.enabled = true;
        }
    }

    public void HideVisual()
    {
        foreach(Graphic graphic in graphics)
        {
            graphic.enabled = false;
        }
    }

    public void SetActive(bool enable)
    {
        gameObject.SetActive(enable);
    }
}
