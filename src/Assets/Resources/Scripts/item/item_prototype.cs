/*
 * Defines item prototypes and their optional build recipes, and builds a table of them indexed by
 * each id's byte value. Each entry is assembled through the nested Builder, which fills one
 * InventoryItemPrototype through chained calls and hands it back from build. After loading, the
 * constructor checks that no id was given twice and that every defined nonzero id has an entry.
 */
using System;

/// <summary>
/// Build time, stock limit and component cost for an item that can be made; requiredResearch stays
/// Base unless a recipe names another.
/// </summary>
public class ItemRecipePrototype {
   public float buildTimeSeconds;
   public int maxStored;
   public int componentCost;
   public ResearchId requiredResearch = ResearchId.Base;
}

public class InventoryItemPrototype {
   public InventoryItemPrototypeId id;
   public InventoryItemCategory category;

   public string name;

   /// <summary>
   /// Defaults to 1; only Pipe and Platform set it, to 5.
   /// </summary>
   public int stackMod = 1;

   /// <summary>
   /// Builder has no setter for this, so every prototype here keeps the enum's default value.
   /// </summary>
   public PropPrototypeId placedBuildingId;

   /// <summary>
   /// Stays null for items built without a recipe call (Loom, Green upgrade slate, Capacity bottle,
   /// Plasma Cell, Component), so readers must allow for a missing recipe.
   /// </summary>
   public ItemRecipePrototype recipe;
}

public class InventoryItemPrototypes {
   public static InventoryItemPrototypes instance;

   readonly InventoryItemPrototype[] itemPrototypes;

   /// <summary>
   /// Returns null for an empty slot; a byte value of 19 or more is past the array and throws.
   /// </summary>
   public InventoryItemPrototype this[InventoryItemPrototypeId id] {
      get {
         return this.itemPrototypes[(byte)id];
      }
   }

   public InventoryItemPrototypes() {
      // Entries may come in any order, since each lands in the slot of its id's byte value.
      InventoryItemPrototype[] prototypesToLoad = new InventoryItemPrototype[] {
          // buildings
          new Builder(InventoryItemPrototypeId.Pipe, InventoryItemCategory.SpecialBuilding, "Pipe")
              .stackMod(5)
              .recipe(new ItemRecipePrototype {
                 buildTimeSeconds = 3,
                  maxStored = 200,
                  componentCost = 1,
                  requiredResearch=ResearchId.Pipes
              }).build(),
          new Builder(InventoryItemPrototypeId.Platform, InventoryItemCategory.SpecialBuilding, "Platform")
              .stackMod(5)
              .recipe(new ItemRecipePrototype {
                 buildTimeSeconds = 3,
                  maxStored = 35,
                  componentCost = 1,
                  requiredResearch=ResearchId.Platforms
              }).build(),
          new Builder(InventoryItemPrototypeId.Congealer, InventoryItemCategory.Building, "Congealer").recipe(new ItemRecipePrototype {
                 buildTimeSeconds = 10,
                  maxStored = 1,
                  componentCost = 10
              }).build(),
          new Builder(InventoryItemPrototypeId.Loom, InventoryItemCategory.Building, "Loom").build(),
          new Builder(InventoryItemPrototypeId.BioVat, InventoryItemCategory.Building, "BioVat").recipe(new ItemRecipePrototype {
                 buildTimeSeconds = 10,
                  maxStored = 1,
                  componentCost = 10
              }).build(),
          new Builder(InventoryItemPrototypeId.Cauldron, InventoryItemCategory.Building, "Cauldron").recipe(new ItemRecipePrototype {
                 buildTimeSeconds = 10,
                  maxStored = 1,
                  componentCost = 10
              }).build(),
          new Builder(InventoryItemPrototypeId.Reducer, InventoryItemCategory.Building, "Reducer").recipe(new ItemRecipePrototype {
                 buildTimeSeconds = 10,
                  maxStored = 1,
                  componentCost = 10
              }).build(),
          new Builder(InventoryItemPrototypeId.NanitePress, InventoryItemCategory.Building, "NanitePress").recipe(new ItemRecipePrototype {
                 buildTimeSeconds = 10,
                  maxStored = 1,
                  componentCost = 10
              }).build(),
          new Builder(InventoryItemPrototypeId.PipeMaker, InventoryItemCategory.Building, "PipeMaker").recipe(new ItemRecipePrototype {
                 buildTimeSeconds = 10,
                  maxStored = 1,
                  componentCost = 10
              }).build(),
          new Builder(InventoryItemPrototypeId.LightUnit, InventoryItemCategory.Building, "Light Unit").recipe(new ItemRecipePrototype {
                 buildTimeSeconds = 10,
                  maxStored = 5,
                  componentCost = 1,
                  requiredResearch=ResearchId.Lights
              }).build(),

          // bonuses
          new Builder(InventoryItemPrototypeId.GreenSlate, InventoryItemCategory.UpgradeSlate, "Green upgrade slate").build(),
          new Builder(InventoryItemPrototypeId.OverrideModule, InventoryItemCategory.UpgradeSlate, "Override Module").recipe(new ItemRecipePrototype {
                 buildTimeSeconds = 20,
                  maxStored = 5,
                  componentCost = 3,
                  requiredResearch=ResearchId.OverrideModules
              }).build(),
          new Builder(InventoryItemPrototypeId.HackSpike, InventoryItemCategory.UpgradeSlate, "Hack Spike").recipe(new ItemRecipePrototype {
                 buildTimeSeconds = 20,
                  maxStored = 5,
                  componentCost = 3,
                 requiredResearch=ResearchId.Pipes
              }).build(),
          new Builder(InventoryItemPrototypeId.PowerCell, InventoryItemCategory.UpgradeSlate, "Power Cell")
          .recipe(new ItemRecipePrototype {
                 buildTimeSeconds = 120,
                  maxStored = 1,
                  componentCost = 10,
                 requiredResearch = ResearchId.PowerCellManufacture
              }).build(),

          new Builder(InventoryItemPrototypeId.CapacityBottle, InventoryItemCategory.UpgradeSlate, "Capacity bottle").build(),
         new Builder(InventoryItemPrototypeId.DisintegratorCharge, InventoryItemCategory.SpecialBuilding, "Disintegrator Charge")
              .recipe(new ItemRecipePrototype
                       {
                           buildTimeSeconds = 20,
                           maxStored = 5,
                           componentCost = 2,
                           requiredResearch = ResearchId.DisintegrationTool
                       }).build(),
          new Builder(InventoryItemPrototypeId.PlasmaCell, InventoryItemCategory.UpgradeSlate, "Plasma Cell").build(),
          new Builder(InventoryItemPrototypeId.Component, InventoryItemCategory.UpgradeSlate, "Component").build(),
      };
      // The size is fixed, not taken from the enum, so every id's byte value must be below 19, or
      // the store below throws IndexOutOfRangeException.
      int maxEntry = 19;
      this.itemPrototypes = new InventoryItemPrototype[maxEntry];

      foreach(InventoryItemPrototype itemPrototype in prototypesToLoad) {
         // A second prototype with the same id finds its slot already filled.
         SUtil.ReleaseAssert(this.itemPrototypes[(byte)itemPrototype.id] == null, "");
         this.itemPrototypes[(byte)itemPrototype.id] = itemPrototype;
      }

      // check for missing table entries
      for(byte i = 0; i < maxEntry; i++) {
         // Skipping value 0 lets that slot stay null; any other defined value below 19 without an
         // entry fails the assert.
         if(Enum.IsDefined(typeof(InventoryItemPrototypeId), i) && i != 0 /* don't check None */) {
            SUtil.ReleaseAssert(this.itemPrototypes[i] != null, "");
         }
      }
   }

   /// <summary>
   /// Each setter writes into the one prototype made at construction and returns the same builder,
   /// so calls chain in any order.
   /// </summary>
   class Builder {
      InventoryItemPrototype prototype = new InventoryItemPrototype();

      public Builder(InventoryItemPrototypeId id, InventoryItemCategory category, string name) {
         this.prototype.id = id;
         this.prototype.category = category;
         this.prototype.name = name;
      }

      public Builder stackMod(int stackMod) {
         this.prototype.stackMod = stackMod;

         return this;
      }

      public Builder recipe(ItemRecipePrototype recipe) {
         this.prototype.recipe = recipe;

         return this;
      }

      /// <summary>
      /// Returns the builder's own object, not a copy, so a setter called after build changes the
      /// prototype already returned.
      /// </summary>
      public InventoryItemPrototype build() {
         return this.prototype;
      }
   }
}
