/*
 * Turns the inspector list of exchange rates into a lookup from resource type to exchange amount.
 * Initialize must build it before the query methods are used, because the dictionary is not
 * serialized.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ResourceGoodsData", menuName = "Data/ResourceGoodsData", order = 101)]
public class ResourceGoodsData : ScriptableObject
{
    [SerializeField] 
    ExchangeRate[] exchangeRates = Array.Empty<ExchangeRate>();

    Dictionary<ResourceType, int> availableExchangeResources = new Dictionary<ResourceType, int>();

    public Dictionary<ResourceType, int> AvailableExchangeResources => availableExchangeResources;

    public void Initialize()
    {
        // When a resource type appears twice, the first rate wins. Calling Initialize again adds
        // nothing already present.
        for (int i = 0; i < exchangeRates.Length; i++) {
            if (!AvailableExchangeResources.ContainsKey(exchangeRates[i].resourceType)) {
                AvailableExchangeResources.Add(exchangeRates[i].resourceType, exchangeRates[i].exchangeAmount);
            }
        }
    }

    public bool IsResourceTradable(ResourceType resourceType)
    {
        return AvailableExchangeResources.ContainsKey(resourceType);
    }

    public int GetTradableAmount(ResourceType resourceType)
    {
        // Throws KeyNotFoundException for a type that is not tradable, so call IsResourceTradable
        // first.
        return AvailableExchangeResources[resourceType];
    }
}
