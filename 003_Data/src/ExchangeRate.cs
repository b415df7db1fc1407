using System;

/// <summary>
/// One tradable resource and the amount it is exchanged in, as listed by ResourceGoodsData.
/// </summary>
[Serializable]
public class ExchangeRate
{
    public ResourceType resourceType;
    public int exchangeAmount;
}
