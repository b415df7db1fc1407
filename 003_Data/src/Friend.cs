/*
 * Declares an NPC subclass that adds no members of its own.
 */
using Pawns.Behaviours;

public class Friend : NPC
{
}
