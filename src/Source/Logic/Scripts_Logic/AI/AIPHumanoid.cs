/*
 * Computer player that works through the current tier's unit list on each tick and orders every
 * unit that may still spawn from a constructor or a shipyard, depending on its category. It also
 * answers a set of cargo-related messages by handing the goods to an idle freighter within 2000
 * units.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIPHumanoid : AIPlayer
{
    private static Dictionary<string, int> armorToArmorValue;

    private void Awake()
    {
        base.Awake();
        sleepTime = 30.0f;
    }

	private void OnDestroy()
	{
        base.OnDestroy();
	}

    protected override void OnTick()
    {
        base.OnTick();

		MatchUnitCountTarget();
    }

    private void MatchUnitCountTarget()
    {
        for (int i = 0; i < tiers[tierIndex].tierUnits.Length; i++)
        {
			AIPlayerTierUnit tierUnit = tiers[tierIndex].tierUnits[i];
            // CanSpawnN only needs to be positive; each tick places at most one order per tier
            // entry, whatever the count.
            if(tierUnit.CanSpawnN(subjectPlayer, tiers[tierIndex].unitLimit, timeInTier) > 0)
            {
                switch (tierUnit.unitTemplate.GetUnitCategory())
                {
                    // Stations and platforms go to the constructor, plain units to the shipyard,
                    // all ordered near this AI player's position.
                    case Unit.UnitCategorys.Station: AIBMConstructor.OrderTemplate(subjectPlayer, tierUnit.unitTemplate, transform.position); break;
                    case Unit.UnitCategorys.Platform: AIBMConstructor.OrderTemplate(subjectPlayer, tierUnit.unitTemplate, transform.position); break;
                    case Unit.UnitCategorys.Unit: AIBMShipyard.OrderTemplate(subjectPlayer, tierUnit.unitTemplate, transform.position); break;
                    case Unit.UnitCategorys.CaUnit: break;
                }
                // The counter rises for every allowed entry, including the CaUnit case, where no
                // order is placed.
                tierUnit.unitsSpawend++;
            }
		}
    }
	
	public override void MsgHandler(string msgKey, Unit u, MCargo.CargoBox[] goods)
	{
		base.MsgHandler(msgKey, u, goods);

        switch (msgKey)
        {
            // All these message keys share one handler.
            case "IGSM-DMNMass":
            case "IGSM-DroneNMass":
            case "IGSM-FuelNMass":
            case "IGSM-AmoNMass":
            case "IGSM-EnergyNMass":
            case "IGSM-RepNMass":
            case "IGSM-BuildNMass":
            case "IGSM-MainNMass":
            case "IGSM-ConNCargo":
                // The search radius is passed squared, here 2000 units.
                AIBFreighter aibFreighter = AIBFreighter.FindOneIdleNear(subjectPlayer, u.transform.position, 2000.0f * 2000.0f);
                if (aibFreighter != null)
                    aibFreighter.RequestTransport(u, goods, 5, false, true);
                break;
            default: break;
        }
    }
}
