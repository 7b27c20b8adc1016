/*
 * Static helpers that return a vehicle or weapon stat from its config, adjusted by the unit's
 * driver when that driver's stat type matches. Each getter reads the base value and, on a match,
 * passes it to Apply, which scales it by the percentage in the driver's Value string. Health,
 * armor, rear armor and speed need a unit. The weapon and area-penetration getters also accept a
 * null unit and then return the base value. GetVehicleDriver works out which driver config belongs
 * to a vehicle: enemies take it from the rival convoy setup and friendly vehicles from the
 * player's convoy state.
 */
using UnityEngine;

public class CombatDriverStats : MonoBehaviour
{
    public static float GetVehicleHealth( CombatUnit cu )
    {
        float value = cu.ConfigVehicle.Health;

        if ( cu.ConfigDriver != null && cu.ConfigDriver.Stat == StatType.Health )
        {
            Apply( cu, ref value );
        }

        return value;
    }

    public static float GetVehicleArmor( CombatUnit cu )
    {
        float value = cu.ConfigVehicle.Armor;

        if ( cu.ConfigDriver != null && cu.ConfigDriver.Stat == StatType.Armor )
        {
            Apply( cu, ref value );
        }

        return value;
    }

    public static float GetVehicleRearArmor( CombatUnit cu )
    {
        float value = cu.ConfigVehicle.RearArmor;

        // Rear armor is boosted by the same Armor stat as front armor.
        if ( cu.ConfigDriver != null && cu.ConfigDriver.Stat == StatType.Armor )
        {
            Apply( cu, ref value );
        }

        return value;
    }

    public static float GetVehicleSpeed( CombatUnit cu )
    {
        float value = cu.ConfigVehicle.MaxSpeed;
        DebugUtils.DevAssert( value > 0, "vehicle doesn't have speed" );

        if ( cu.ConfigDriver != null && cu.ConfigDriver.Stat == StatType.Speed )
        {
            Apply( cu, ref value );
        }

        return value;
    }

    public static float GetWeaponPenetration( CombatUnit cu, ConfigWeapon cw )
    {
        float value = cw.Penetration;

        if ( cu != null &&  cu.ConfigDriver != null && cu.ConfigDriver.Stat == StatType.Penetration )
        {
            Apply( cu, ref value );
        }

        return value;
    }

    public static float GetAreaDamagePenetration( CombatUnit cu )
    {
        float value = ConfigManager.Instance.ConfigData.Consts.AreaDamagePenetration;

        if ( cu != null && cu.ConfigDriver != null && cu.ConfigDriver.Stat == StatType.Penetration )
        {
            Apply( cu, ref value );
        }

        return value;
    }

    public static float GetWeaponHitForce( CombatUnit cu, ConfigWeapon cw )
    {
        float value = cw.HitForce;

        // Hit force is boosted by drivers whose stat is Damage.
        if ( cu != null && cu.ConfigDriver != null && cu.ConfigDriver.Stat == StatType.Damage )
        {
            Apply( cu, ref value );
        }

        return value;
    }

    public static float GetWeaponRateOfFire( CombatUnit cu, ConfigWeapon cw )
    {
        float value = cw.RateOfFire;

        if ( cu != null && cu.ConfigDriver != null && cu.ConfigDriver.Stat == StatType.RateOfFire )
        {
            Apply( cu, ref value );
        }

        return value;
    }

    public static float GetWeaponMagSize( CombatUnit cu, ConfigWeapon cw )
    {
        float value = cw.MagSize;

        if ( cu != null && cu.ConfigDriver != null && cu.ConfigDriver.Stat == StatType.MagSize )
        {
            Apply( cu, ref value );
        }

        return value;
    }

    public static float GetWeaponAccuracy( CombatUnit cu, ConfigWeapon cw )
    {
        float value = cw.Accuracy;

        if ( cu != null && cu.ConfigDriver != null && cu.ConfigDriver.Stat == StatType.Accuracy )
        {
            Apply( cu, ref value );
        }

        return value;
    }

    public static float GetWeaponAttackRange( CombatUnit cu, ConfigWeapon cw )
    {
        float value = cw.AttackRange;

        if ( cu != null && cu.ConfigDriver != null && cu.ConfigDriver.Stat == StatType.MaxRange )
        {
            Apply( cu, ref value );
        }

        return value;
    }

    public static float GetWeaponReloadTime( CombatUnit cu, ConfigWeapon cw )
    {
        float value = cw.ReloadTime;

        if ( cu != null && cu.ConfigDriver != null && cu.ConfigDriver.Stat == StatType.ReloadTime )
        {
            Apply( cu, ref value );
        }

        return value;
    }

    public static ConfigDriver GetVehicleDriver( CombatVehicle cv )
    {
        ConfigDriver driver = null;

        // A vehicle without state gets no driver.
        if ( cv.StateVehicle == null )
        {
            return null;
        }

        // Enemy drivers come only from rival battles, where the map POI's convoy drivers are
        // matched by vehicle ID. In other battle types the enemy driver stays null.
        if ( cv.Enemy )
        {
            if( SingletonMono<CombatBuilder>.Instance.MapSetup != null && SingletonMono<CombatBuilder>.Instance.MapSetup.m_battleType == BattleType.Rival )            
            {
                foreach ( StatePOIDriver spd in SingletonMono<CombatBuilder>.Instance.MapSetup.m_statePOI.Convoy.Drivers )
                {
                    if ( spd.POIVehicle == null )
                    {
                        continue;
                    }

                    // The loop does not stop at a match, so if several drivers name the same
                    // vehicle, the last one with a non-empty ID wins.
                    if ( cv.StateVehicle.VehicleID == spd.POIVehicle.VehicleID )
                    {
                        if ( spd.DriverID != null && spd.DriverID != string.Empty )
                        {
                            driver = ConfigData.Inst.FindDriver( spd.DriverID );
                        }
                    }
                }
            }
        }
        else if ( cv.Type == UnitType.Vehicle )
        {
            // Friendly vehicles look up their driver in the convoy state by the vehicle's ID.
            // Other friendly unit types get none.
            StateDriver stateDriver = StateConvoy.Inst.GetDriverForVehicleUID(cv.StateVehicle.ID);

            // An empty DriverID leaves the result null.
            if (stateDriver != null && stateDriver.DriverID != string.Empty)
            {
                driver = ConfigManager.Instance.ConfigData.GetDriver( stateDriver.DriverID );
            }
        }

        return driver;
    }

    private static void Apply( CombatUnit cu, ref float value )
    {
        float percentage;

        // Value is a signed percentage string, and unparsable text leaves the value unchanged.
        // Example: a base of 200 with Value "15" gives 230, and with "-10" gives 180.
        if ( cu.ConfigDriver != null && float.TryParse( cu.ConfigDriver.Value, out percentage ) )
        {
            value = value * ( 1.0f + ( percentage / 100.0f ) );
        }
    }
}
