/*
 * Initialization component that loads a spot's savegame once its services are ready. AwakeEx waits
 * for the injected handler, spot and nav mesh builder, and also for the spot's brick set handler
 * unless the spot is a micro spot, before calling Load. Load uses slot 0's name when no slot is
 * selected. It loads with the SlotSavedIfFinished_LastFinished_Null order, selecting the slot and
 * falling back to the default construction, and then schedules a nav mesh update.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public class ConstructionSpotInitialSavegameLoader : InitializationBehaviour
    {
        [Injected]
        private ConstructionsHandler constructionsHandler;
        
        [Injected]
        private ConstructionSpot constructionSpot;

        [Injected]
        private NavMeshBuilder navMeshBuilder;

        private bool loaded = false;

        public bool Loaded => loaded;

        protected override IEnumerable AwakeEx() {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                GetService(out constructionsHandler),
                GetService(out constructionSpot),
                GetService(out navMeshBuilder)
            );

            // Only full spots have a brick set handler to wait for, and it must be awake before
            // bricks are instantiated.
            if (!constructionSpot.IsMicroSpot)
            {
                yield return WaitForServiceToAwake(constructionSpot.BrickSetHandler);
            }

            Load();
        }

        public void Load()
        {
            // Reset first, so Loaded stays false if loading throws partway.
            loaded = false;
            //! Actual Savegame loading
            string slotToLoad = constructionsHandler.GetSavegameSlotName(constructionSpot);
            if (string.IsNullOrWhiteSpace(slotToLoad))
            {
                slotToLoad = Config_Lego.GetConstructionSpotSaveSlotName(0);
            }

            // Loading the actual selected slot if finished
            // with last finished as fallback
            // with null as last fallback
            constructionsHandler.LoadSavegameIntoSpot(
                constructionSpot,
                slotToLoad,
                
                ConstructionsProfile.ConstructionLoadOrder.SlotSavedIfFinished_LastFinished_Null,
                true,
                true
                );            
            
            // Scheduled after the bricks are placed, so the update sees the loaded construction.
            navMeshBuilder.ScheduleForceUpdate();
            loaded = true;
        }        
    }
}
