/*
 * Fills a scroll list with resource panels: one panel for the wallet's coin count first, then one
 * for each inventory slot that holds a positive amount of something that is not a weapon, ability
 * or vehicle. It plugs into the base class's refresh cycle. There, Clear deactivates the pooled
 * panels and this override reacquires them in order, so panels are reused rather than recreated on
 * every refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIResourceScrollContent : UIScrollContent
{
   
    protected override void Awake( )
    {
        base.Awake( );
    }

    protected override void RebuildPanels( )
    {
        // coins
        ConfigItem configItem = ConfigData.Inst.GetItem( UIPaths.ItemCoins );
        // The coin panel is acquired before the loop, so it always takes the first free pooled
        // slot. If it cannot be acquired or lacks the component, no inventory panels are built
        // either, because the loop sits inside both checks.
        GameObject gameObject = Acquire();
        if( gameObject != null )
        {
            UIInventoryItemRecipe item = gameObject.GetComponent<UIInventoryItemRecipe>();
            DebugUtils.DevAssert( item != null , "no UIGarageItemPanel");
            if( item != null )
            {
                item.Image.sprite = SingletonMono< SpriteStash >.Instance.GetSprite( UIPaths.MAP_UI_INVENTORY + configItem.InventoryIcon );
                item.Amount.text = LS.Format( "{0}" , StateWallet.Inst.Coins );
                item.SetProgress( 0 , false , true );

                item.SetResourceName( LS.Get( configItem.Text ) , true );

                // exotics
                
                foreach( StateInventorySlot slot in StateInventory.Inst.Slots )
                {
                    // Skips slots that are empty and slots whose resource is a weapon, ability or
                    // vehicle. For example, a slot holding 3 of a plain resource gets a panel,
                    // while a slot with amount 0 does not.
                    if( slot.Amount > 0  
                        && 
                            !ConfigData.Inst.IsAWeapon( slot.ResourceID ) 
                        && !ConfigData.Inst.IsAnAbility( slot.ResourceID ) 
                        && !ConfigData.Inst.IsAVehicle( slot.ResourceID ) 

                        )
                    {
                        gameObject = Acquire();
                        if( gameObject != null )
                        {
                            // The item variable is reused for each new panel. The coin panel was
                            // already filled, so overwriting the reference leaves it unchanged.
                            item = gameObject.GetComponent<UIInventoryItemRecipe>();
                            DebugUtils.DevAssert( item != null , "no UIGarageItemPanel");
                            if( item != null )
                            {
                                ConfigItem ci = ConfigData.Inst.GetItem( slot.ResourceID );
                                item.Image.sprite = SingletonMono< SpriteStash >.Instance.GetSprite( UIPaths.MAP_UI_INVENTORY  + ci.InventoryIcon );
                                item.Amount.text = LS.Format( "{0}" , slot.Amount );
                                item.SetProgress( 0 , false , true );

                                item.SetResourceName( LS.Get( ci.Text ) , true );
                            }
                        }
                    }
                }
            }            
        }
    }

}
