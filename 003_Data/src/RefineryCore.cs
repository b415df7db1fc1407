/*
 * Drives one refinery's refining flow: spending the input resources, showing the pickup animation,
 * granting products and keeping the refinery's billboard UI in step. Refine deducts resources and
 * throws pooled pickups into the gib point. After the last one lands, it either grants products at
 * once or queues them in the level save and starts a coroutine. That coroutine runs on the owning
 * Refinery and calls Refined once per queued item until AmountQueued reaches zero. RefineryActive
 * and the stored coroutine handle are shared across these methods, so only one sequence runs at a
 * time and popup-driven UI refreshes wait until refining ends.
 */
using System.Collections;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// Per-refinery state and logic owned by a Refinery; the constructor hooks static popup events, so
/// RemoveListeners must be called before the instance is dropped or those events keep it alive and
/// keep refreshing its UI.
/// </summary>
[System.Serializable]
public class RefineryCore
{
    /// <summary>
    /// Owning refinery: supplies data, animator, billboards, level and the MonoBehaviour that hosts
    /// the coroutines.
    /// </summary>
    private Refinery refinery;

    /// <summary>
    /// Queued refine units: Refine adds amount * multiplier, and each dequeuing Refined call
    /// removes one. Billboards show it times the first current product's amount.
    /// </summary>
    public int AmountQueued { get; set; }
    /// <summary>
    /// Tier read from save data at the latest queued Refine and stored alongside the queued amount
    /// in the level save.
    /// </summary>
    public int CurrentlyRefinedTier { get; set;}

    /// <summary>
    /// Non-null while a refining sequence runs; both sequences set it back to null on exit so
    /// Refine can start a new one.
    /// </summary>
    private Coroutine refiningSequenceCoroutine;
    public Coroutine RefiningSequenceCoroutine { get { return refiningSequenceCoroutine; } set { refiningSequenceCoroutine = value; } }
    /// <summary>
    /// Set by Refine and cleared when an unqueued refine finishes or a sequence ends; UpdateUI does
    /// nothing while it is true.
    /// </summary>
    public bool RefineryActive { get; private set; }

    /// <summary>
    /// Start as empty arrays so ActiveResourcesEvent can concatenate them before either Update
    /// method has filled them.
    /// </summary>
    private ResourceType[] currentRequirementResourceTypes = new ResourceType[0];
    private ResourceType[] currentProductResourceTypes = new ResourceType[0];


    public RefineryCore(Refinery refinery)
    {
        // Refresh the billboards whenever a CollectPopUp opens or closes, unless refining is in
        // progress.
        CollectPopUp.onClose += UpdateUI;
        CollectPopUp.onOpen += UpdateUI;

        this.refinery = refinery;
    }


    /// <summary>
    /// Spends the resources for one refine request and animates it; products are granted later,
    /// from animation callbacks or the queue coroutine, not within this call.
    /// </summary>
    public void Refine(Pawn pawn, ResourceInfo[] resources, int amount, int multiplier)
    {
        // An inactive refinery neither takes resources nor changes any state.
        if (!refinery.Active)
            return;

        RefineryActive = true;

        int amountToRefine = GetRefineAmount(amount, multiplier);
        // Pickups start at the pawn's skin centre when a skin is set, otherwise at the pawn's
        // root.
        Vector3 spawnPosition = pawn.SkinSet ? pawn.Skin.CenterPoint.position : pawn.transform.position;

        // In queue mode the request is recorded in the level save before any animation, so the
        // queued amount is held even if the sequence has not started yet.
        if (refinery.Data.RefiningQueue)
        {
            CurrentlyRefinedTier = SaveManager.I.Game.GetRefineryTierSaveData(refinery.Data.RefineryType).TierCurrent;
            SaveManager.I.CurrentLevel.EnqueueRefineryProducts(refinery.ElementIndex, CurrentlyRefinedTier, amountToRefine);
            AmountQueued += amountToRefine;
        }

        // Counts down so resource 0 is handled last; lastPickup below depends on this order.
        for (int i = resources.Length - 1; i >= 0; i--)
        {
            // A per-iteration copy, so each callback sees its own resource index rather than the
            // shared loop variable.
            int index = i;
            ResourceInfo info = resources[i];
            // Total cost of this resource, e.g. 2 per unit, amount 3, multiplier 2 gives 12,
            // deducted as a negative AddResource.
            int resourceAmount = info.Amount * amount * multiplier;
            SaveManager.I.Resources.AddResource(info.Type, -resourceAmount, true, true, true);

            AssetData.LoadResourceData($"{info.Type}", (ResourceData resourceData) =>
            {
                resourceData.GetPickupPrefab((PickupObject pickupPrefab) =>
                {
                    // Caps the visual to 10 pickups: a cost of 12 spawns 10, a cost of 3 spawns 3,
                    // and a cost of 0 spawns none and takes the else branch.
                    int spawnAmount = Mathf.Min(resourceAmount, 10);
                    Vector3 localScale = pickupPrefab.transform.localScale;

                    // Spawn gib pickups and when the last one is returned to the pool, call the event that goes onto the
                    // next phase of the refining sequence
                    if (spawnAmount > 0)
                    {
                        for (int j = spawnAmount - 1; j >= 0; j--)
                        {
                            // Resource 0's pickup 0 is flagged as the one whose arrival finishes
                            // the refine, as both loops count down to zero.
                            bool lastPickup = index == 0 && j == 0;
                            PickupObject pickupObject = PoolManager.Spawn<PickupObject>(pickupPrefab, 3, 1);

                            pickupObject.Initialize(refinery.Level, pickupPrefab, spawnPosition, Random.rotation, localScale, 0.3f, false);

                            // Random sideways direction in [-1, 1] with a fixed upward 3, in the
                            // refinery's space, normalised and scaled to speed 12; (0, 3, 0) gives
                            // a straight-up throw at 12.
                            Vector3 velocity = refinery.transform.TransformVector(new Vector3(Random.Range(-1f, 1f), 3f, Random.Range(-1f, 1f))).normalized;
                            pickupObject.Throw(velocity * 12f, Random.rotation.eulerAngles * 1.5f, 0f, 0f, 0.6f, () =>
                            {
                                // After the throw lands, the pickup flies to the gib point; the
                                // finishing step runs only after that flight.
                                pickupObject.Animate(refinery.GibPoint, 0.25f, Curves.easeIn, true, true, () =>
                                {
                                    if (lastPickup)
                                    {
                                        if (refinery.Data.RefiningQueue)
                                        {
                                            // Preloads tool and armor data for the current
                                            // products so they are ready when the queue later
                                            // grants them; the loaded results are discarded here.
                                            foreach (ProductInfo productInfo in refinery.Data.GetProductsCurrent())
                                            {
                                                AssetData.GetProductData(productInfo.productKey, AssetData.GetType(productInfo.productKey), productData =>
                                                {
                                                    if (productData.ToolData)
                                                        AssetManager.I.Assets.ToolRepository.LoadToolData(productData.ToolData.Type, productData.ToolData.name, null);
                                                    if (productData.ArmorData)
                                                        AssetManager.I.Assets.ArmorRepository.LoadArmorData(productData.ArmorData.name, null);
                                                });
                                            }

                                            // On first refine, should update the UI to show the product that will be crafted
                                            foreach (BillboardUI billboard in refinery.GetAllBillboardEntities())
                                            {
                                                if (billboard is RefineryUI refineryUI)
                                                    refineryUI.SetAmount(AmountQueued * refinery.Data.GetProductsCurrent()[0].amount);
                                            }

                                            // Reuses a running sequence, so repeated refines only
                                            // raise AmountQueued and one coroutine works through
                                            // all of them.
                                            if (refiningSequenceCoroutine == null)
                                                refiningSequenceCoroutine = StartRefiningSequence();
                                        }
                                        else
                                        {
                                            // Unqueued refinery: grant the whole amount at once
                                            // without touching AmountQueued, then clear the active
                                            // flag.
                                            Refined(refinery.Data.GetProductsCurrent(), amountToRefine, false, false);
                                            RefineryActive = false;
                                        }

                                        // Recompute requirement types before ActiveResourcesEvent
                                        // publishes them with the product types.
                                        UpdateCurrentRequirementResourceTypes();
                                        ActiveResourcesEvent(true);

                                        if (refinery.Data.RefiningQueue)
                                        {
                                            foreach (BillboardUI billboard in refinery.GetAllBillboardEntities())
                                            {
                                                if (billboard is RefineryUI refineryUI)
                                                    refineryUI.ToggleProducts(true, false, false);
                                            }
                                        }
                                    }

                                    // Each pickup goes back to the pool after its flight,
                                    // including the last one after the finishing work above.
                                    PoolManager.Return(pickupPrefab, pickupObject);
                                });
                            });
                        }
                    }
                    else
                    {
                        // No pickups to animate for this resource, so the same finishing steps as
                        // the last-pickup path run straight away inside the load callback.
                        if (refinery.Data.RefiningQueue)
                        {
                            foreach (ProductInfo productInfo in refinery.Data.GetProductsCurrent())
                            {
                                AssetData.GetProductData(productInfo.productKey, AssetData.GetType(productInfo.productKey), productData =>
                                {
                                    if (productData.ToolData)
                                        AssetManager.I.Assets.ToolRepository.LoadToolData(productData.ToolData.Type, productData.ToolData.name, null);
                                    if (productData.ArmorData)
                                        AssetManager.I.Assets.ArmorRepository.LoadArmorData(productData.ArmorData.name, null);
                                });
                            }

                            // On first refine, should update the UI to show the product that will be crafted
                            foreach (BillboardUI billboard in refinery.GetAllBillboardEntities())
                            {
                                if (billboard is RefineryUI refineryUI)
                                    refineryUI.SetAmount(AmountQueued * refinery.Data.GetProductsCurrent()[0].amount);
                            }

                            if (refiningSequenceCoroutine == null)
                                refiningSequenceCoroutine = StartRefiningSequence();
                        }
                        else
                        {
                            Refined(refinery.Data.GetProductsCurrent(), amountToRefine, false, false);
                            RefineryActive = false;
                        }

                        UpdateCurrentRequirementResourceTypes();
                        ActiveResourcesEvent(true);

                        if (refinery.Data.RefiningQueue)
                        {
                            foreach (BillboardUI billboard in refinery.GetAllBillboardEntities())
                            {
                                if (billboard is RefineryUI refineryUI)
                                    refineryUI.ToggleProducts(true, false, false);
                            }
                        }
                    }
                });
            });
        }
    }


    /// <summary>
    /// Grants products for a finished refine and refreshes the billboards; dequeue and
    /// updateAmountQueued both true means one queued unit is consumed, and idle suppresses the
    /// gear-upgrade UI state.
    /// </summary>
    public void Refined(ProductInfo[] products, int amount, bool dequeue = true, bool updateAmountQueued = true, bool idle = false)
    {
        // Nothing to grant: no sound, no OnRefined event.
        if (products.IsNullOrEmpty())
            return;

        if (dequeue && updateAmountQueued)
        {
            // With an empty queue the call returns before granting anything, so extra calls cannot
            // hand out products that were never paid for.
            if (AmountQueued <= 0)
                return;

            AmountQueued--;

            ProductInfo[] currentProducts = refinery.Data.GetProductsCurrent();
            // The billboard count needs the first current product's amount, e.g. 4 units left
            // times 2 each shows 8.
            if (!currentProducts.IsNullOrEmpty() && currentProducts[0] != null)
            {
                foreach (BillboardUI billboard in refinery.GetAllBillboardEntities())
                {
                    if (billboard is RefineryUI refineryUI)
                        refineryUI.SetAmount(AmountQueued * currentProducts[0].amount);
                }
            }
        }

        // Set from inside the product callbacks, so it is only meaningful once they have run.
        bool gearUpgrade = false;

        int count = products.Length;
        int index = 0;
        for (int i = 0; i < count; i++)
        {
            index = i;
            ProductInfo productInfo = products[i];
            if (productInfo != null)
            {
                AssetData.GetProductData(productInfo.productKey, AssetData.GetType(productInfo.productKey), productData =>
                {
                    // Unknown product keys are skipped silently.
                    if (productData == null)
                        return;

                    // Per-product amount times the refine amount, e.g. 5 per refine with amount 1
                    // grants 5, or with amount 6 (unqueued) grants 30.
                    int productAmount = productInfo.amount * amount;

                    if (productData.ResourceData)
                        SaveManager.I.Resources.AddResource(productData.ResourceData.Type, productAmount, true, true, true);
                    // A tool or armor product is given to every player in the level, unlocked in
                    // the save and equipped, and each player is restored to full health.
                    if (productData.ToolData)
                    {
                        gearUpgrade = true;
                        ToolData toolData = productData.ToolData;
                        SaveManager.I.Items.UnlockTool(toolData.name, toolData.Type);
                        foreach (Player player in refinery.Level.Players)
                        {
                            player.Inventory.SetTool(toolData);
                            player.Health.SetFullHealth();
                        }

                    }
                    if (productData.ArmorData)
                    {
                        gearUpgrade = true;
                        ArmorData armorData = productData.ArmorData;
                        SaveManager.I.Items.UnlockArmor(armorData.name, armorData.Type, true);
                        foreach (Player player in refinery.Level.Players)
                        {
                            player.Inventory.SetArmor(armorData);
                            player.Health.SetFullHealth();
                        }
                    }

                    string infoText = $"+{productAmount}";

                    // Only resource products get a floating popup, shown after their overlay
                    // sprite asset has loaded so the text can embed it.
                    if (productData.ResourceData)
                        AssetManager.LoadSpriteAsset($"SpriteAssets/LevelResources/{productData.ResourceData.SpriteAsset}Overlay.asset", () =>
                        {
                            infoText = $"+{productAmount}<sprite=\"{productData.ResourceData.SpriteAsset}Overlay\" index=0>";

                            foreach (BillboardUI billboard in refinery.GetAllBillboardEntities())
                            {
                                if (billboard is RefineryUI refineryUI)
                                {
                                    Transform infoPopupPoint = refineryUI.InfoPopupPoint;
                                    Vector3 pos = infoPopupPoint.position + infoPopupPoint.up * (i + 1);

                                    // Each player-bound billboard gets its own popup, aligned to
                                    // that player's camera rotation and placed on the camera's
                                    // layer.
                                    if (billboard.Player && billboard.Player.CameraController)
                                        refinery.Level.SpawnWorldPopup(infoText, pos, billboard.Player.CameraController.Rotation, billboard.Player.CameraController.gameObject.layer, billboard.Player);
                                }
                            }
                        });

                    // Update refine UI on last product
                    if (index == count - 1)
                    {
                        // A new tool or armor switches the billboards into their gear-upgrade
                        // state unless the grant comes from an idle path.
                        if (gearUpgrade && !idle)
                        {
                            foreach (BillboardUI billboard in refinery.GetAllBillboardEntities())
                            {
                                if (billboard is RefineryUI refineryUI)
                                    refineryUI.ToggleProducts(false, true, false);
                            }
                        }
                        else
                        {
                            // Buttons are re-enabled only when no player is interacting, and only
                            // for a dequeuing grant or a refinery without a queue; otherwise the
                            // product list is just refreshed.
                            if (refinery.Data.RefiningDisablesButtons && (dequeue || !refinery.Data.RefiningQueue))
                            {
                                foreach (BillboardUI billboard in refinery.GetAllBillboardEntities())
                                {
                                    if (billboard is RefineryUI refineryUI)
                                        refineryUI.ToggleProducts(!refinery.Interacting, true, false);
                                }
                            }
                            else
                            {
                                foreach (BillboardUI billboard in refinery.GetAllBillboardEntities())
                                {
                                    if (billboard is RefineryUI refineryUI)
                                        refineryUI.UpdateProducts(false);
                                }
                            }
                        }
                    }
                });
            }
        }

        // The sound plays once per call, chosen by refinery type, without waiting for the product
        // data callbacks.
        RefinedSFX(products[0]);

        // A throwing OnRefined listener is logged with level and refinery names instead of
        // escaping Refined and stopping the coroutine that called it.
        try
        {
            refinery.OnRefined.Invoke();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Refinery's OnRefined event is broken ({refinery.Level.gameObject.name} - {refinery.gameObject.name}). Exception: {e}");
        }
    }


    /// <summary>
    /// Popup-triggered refresh; skipped while refining so it does not re-enable buttons
    /// mid-sequence.
    /// </summary>
    private void UpdateUI()
    {
        if (RefineryActive)
            return;

        if (refinery.Data.RefiningDisablesButtons)
        {
            foreach (BillboardUI billboard in refinery.GetAllBillboardEntities())
            {
                if (billboard is RefineryUI refineryUI)
                    refineryUI.ToggleProducts(!refinery.Interacting, true, true);
            }
        }
        else
        {
            foreach (BillboardUI billboard in refinery.GetAllBillboardEntities())
            {
                if (billboard is RefineryUI refineryUI)
                    refineryUI.UpdateProducts(false);
            }
        }
    }


    public void RemoveListeners()
    {
        CollectPopUp.onClose -= UpdateUI;
        CollectPopUp.onOpen -= UpdateUI;
    }


    public Coroutine StartRefiningSequence()
    {
        // The coroutine is hosted by the refinery's MonoBehaviour; IndependentSequence selects a
        // fixed-duration timer over animation-driven progress.
        return refinery.StartCoroutine(refinery.IndependentSequence ? IndependentRefiningSequence() : RefiningSequence());
    }


    /// <summary>
    /// Animation-driven sequence: shows progress from the refine animation and ends once
    /// AmountQueued reaches zero; in this class only dequeuing Refined calls lower it, and this
    /// loop never calls Refined itself.
    /// </summary>
    public IEnumerator RefiningSequence()
    {
        refinery.Animator.SetBool(AnimHash.Working, true);
        // Checked every frame until layer 0 has entered the "Refine" state, so progress is never
        // read from a previous state.
        yield return new WaitUntil(() => refinery.Animator.GetCurrentAnimatorStateInfo(0).IsName("Refine"));

        while (AmountQueued > 0)
        {
            foreach (BillboardUI billboard in refinery.GetAllBillboardEntities())
            {
                if (billboard is RefineryUI refineryUI)
                    refineryUI.SetProgress((refinery.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime) % 1f);
            }

            yield return null;
        }

        foreach (BillboardUI billboard in refinery.GetAllBillboardEntities())
        {
            if (billboard is RefineryUI refineryUI)
            {
                refineryUI.UpdateProducts(true);
                refineryUI.SetProgress(0f);
            }
        }

        // Billboards and controls are refreshed before the active flag clears, then refining is
        // marked finished.
        refinery.UpdateControls();

        refinery.Animator.SetBool(AnimHash.Working, false);

        RefineryActive = false;

        // Cleared last so the next Refine starts a fresh sequence rather than reusing a finished
        // one.
        refiningSequenceCoroutine = null;
    }


    /// <summary>
    /// Timer-driven sequence: each queued unit takes RefiningDuration seconds and is then dequeued
    /// from the save and granted here.
    /// </summary>
    private IEnumerator IndependentRefiningSequence()
    {
        refinery.Animator.SetBool(AnimHash.Working, true);
        yield return new WaitUntil(() => refinery.Animator.GetCurrentAnimatorStateInfo(0).IsName("Refine"));

        while (AmountQueued > 0)
        {
            float t = 0f;
            while (t < 1f)
            {
                // Advances by frame time over duration, e.g. a 4-second duration at 60 frames per
                // second adds about 0.0042 per frame, about 240 frames per unit.
                t += Time.deltaTime / refinery.Data.RefiningDuration;

                foreach (BillboardUI billboard in refinery.GetAllBillboardEntities())
                {
                    if (billboard is RefineryUI refineryUI)
                        refineryUI.SetProgress(t);
                }
                yield return null;
            }

            foreach (BillboardUI billboard in refinery.GetAllBillboardEntities())
            {
                if (billboard is RefineryUI refineryUI)
                {
                    refineryUI.UpdateProducts(false);
                    refineryUI.SetProgress(0f);
                }
            }

            // Removes one queued entry from the level save and saves level and game right away, so
            // the dequeue persists before products are granted.
            int index = SaveManager.I.CurrentLevel.DequeueRefineryProduct(refinery.ElementIndex);
            SaveManager.I.CurrentLevel.Save();
            SaveManager.I.Game.Save();

            // A negative result grants nothing; otherwise that value picks the product set and one
            // unit is granted, which lowers AmountQueued.
            if (index >= 0)
                Refined(refinery.Data.GetProducts(index), 1, true, true, false);

            // Waits a frame between units so the next timer starts on a fresh frame.
            yield return null;
        }

        foreach (BillboardUI billboard in refinery.GetAllBillboardEntities())
        {
            if (billboard is RefineryUI refineryUI)
                refineryUI.SetProgress(0f);
        }

        refinery.Animator.SetBool(AnimHash.Working, false);

        RefineryActive = false;

        refiningSequenceCoroutine = null;
    }


    /// <summary>
    /// Publishes the interaction change and the active resource types, requirements first and then
    /// products; a type in both lists appears twice.
    /// </summary>
    public void ActiveResourcesEvent(bool onEnter)
    {
        EventManager.Events.OnBuildingInteractionChanged.Invoke(onEnter);
        EventManager.Events.OnActiveResourcesChanged.Invoke(currentRequirementResourceTypes.Concat(currentProductResourceTypes).ToArray());
    }


    /// <summary>
    /// Collects each distinct resource type across all current requirement collections, in
    /// first-seen order.
    /// </summary>
    public void UpdateCurrentRequirementResourceTypes()
    {
        var resourceTypes = new System.Collections.Generic.List<ResourceType>();

        foreach (ResourceCollection resourceCollection in refinery.Data.GetRequirementsCurrent())
        {
            foreach (ResourceInfo resourceInfo in resourceCollection.resources)
            {
                ResourceType resourceType = resourceInfo.Type;
                if (!resourceTypes.Contains(resourceType))
                    resourceTypes.Add(resourceType);
            }
        }

        currentRequirementResourceTypes = resourceTypes.ToArray();
    }

    /// <summary>
    /// Fills the product types asynchronously: regular products first, then ad products, and the
    /// field is replaced only once every ad callback has arrived.
    /// </summary>
    public void UpdateCurrentProductResourceTypes()
    {
        var resourceTypes = new System.Collections.Generic.List<ResourceType>();

        ProductInfo[] products = refinery.Data.GetProductsCurrent();
        if (products != null)
        {
            int length = products.Length;
            int amount = 0;

            for (int pi = 0; pi < products.Length; pi++)
            {
                AssetData.GetProductData(products[pi].productKey, AssetData.GetType(products[pi].productKey), productData =>
                {
                    // Counts finished callbacks so the ad stage starts only after the last regular
                    // product has been seen, whatever order they arrive in.
                    amount++;
                    ResourceData resourceData = productData.ResourceData;
                    if (resourceData)
                    {
                        ResourceType resourceType = resourceData.Type;
                        if (!resourceTypes.Contains(resourceType))
                            resourceTypes.Add(resourceType);
                    }
                    if (amount == length)
                    {
                        var adProducts = refinery.Data.GetProductsForAdCurrent();
                        // With null or empty ad products the last-callback check never passes, so
                        // the stored product types are left as they were.
                        if (adProducts != null)
                        {
                            int adLength = adProducts.Length;
                            int adAmount = 0;
                            for (int adIndex = 0; adIndex < adProducts.Length; adIndex++)
                            {
                                AssetData.GetProductData(adProducts[adIndex].productKey, AssetData.GetType(adProducts[adIndex].productKey), adProductData =>
                                {
                                    adAmount++;
                                    ResourceData adResourceData = adProductData.ResourceData;
                                    if (adResourceData)
                                    {
                                        ResourceType resourceType = adResourceData.Type;
                                        if (!resourceTypes.Contains(resourceType))
                                            resourceTypes.Add(resourceType);
                                    }
                                    if (adAmount == adLength)
                                    {
                                        currentProductResourceTypes = resourceTypes.ToArray();
                                    }
                                });
                            }
                        }
                    }
                });
            }
        }
    }


    private void RefinedSFX(ProductInfo product)
    {
        // Picks the refined sound by refinery type: a throw sound for tool refineries, the armorer
        // sound for tailor types, the trader action, and a single gib-stack sound for any other
        // type.
        switch (refinery.Data.RefineryType)
        {
            case RefineryType.Axe:
            case RefineryType.Pickaxe:
            case RefineryType.Sword:
                SoundManager.I.ThrowProduct(refinery.Data.RefineryType);
                break;
            case RefineryType.Tailor:
            case RefineryType.TailorChestplate:
            case RefineryType.TailorHelmet:
                SoundManager.I.ConstructionSpecial(SoundManager.ConstructionSoundType.Armorer);
                break;
            case RefineryType.Trader:
                SoundManager.I.ConstructionAction(SoundManager.ConstructionSoundType.Trader, refinery.gameObject);
                break;
            default:
                SoundManager.I.GibStackSingle(refinery.gameObject);
                break;
        }
    }


    /// <summary>
    /// Total units for one request, e.g. amount 3 with multiplier 2 gives 6.
    /// </summary>
    private int GetRefineAmount(int amount, int multiplier)
    {
        return amount * multiplier;
    }
}
