/*
 * Declares an empty Unity component with no fields or behaviour.
 */
using UnityEngine;

namespace Assets.Scripts.Weapons.Charge
{
    public class ChargeProjectile : MonoBehaviour
    {

    }

}
