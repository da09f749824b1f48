/*
 * A marker with no members, derived from PropertyAttribute so a property drawer can target the
 * fields tagged with it.
 */
using UnityEngine;

namespace Assets.Scripts.Utilities.Attributes
{
    public class EnumFlagsAttribute : PropertyAttribute
    {
    }
}
