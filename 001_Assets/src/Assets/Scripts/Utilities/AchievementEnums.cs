/*
 * Groups named integer constants in a nested enum; cast a member to int to read its value.
 */
using UnityEngine;

public class AchievementEnums : MonoBehaviour
{
    public enum Values
    {
        WALL_KILLS = 5,
        WALL_DEATHS = 25,
        HUNDRED_KILLS = 100,
        THOUSAND_KILLS = 1000
    }
}
