using System;

/// <summary>
/// A product and how many of it are given. productKey names a ProductData asset, whose folder
/// AssetData.GetType works out from the key; an empty key means no product.
/// </summary>
[Serializable]
public class ProductInfo
{
    public string productKey;
    public int amount = 1;
}
