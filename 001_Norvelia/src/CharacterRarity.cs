/// <summary>
/// Three character rarity tiers, valued 0 to 2 in declaration order.
/// </summary>
public enum CharacterRarity {
    Basic,
    Rare,
    Epic
}
