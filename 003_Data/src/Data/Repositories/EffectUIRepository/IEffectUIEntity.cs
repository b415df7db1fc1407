/*
 * Display data for an effect, looked up by Id, with title and description keys, an integer value
 * and a sprite handed back through a callback.
 */
using Data.Repositories;
using UnityEngine;
using System;

namespace Data.Repositories.EffectUIRepository
{
    public interface IEffectUIEntity : IEntity
    {
        string TitleKey { get; }
        string DescriptionKey { get; }
        int Value { get; }
        void GetSprite(Action<Sprite> callBack);
    }
}
