/*
 * Builds a lookup table of fluid prototypes, each with a lowercase display name, a colour and an
 * icon sprite loaded from Resources. FluidPrototypes creates one prototype per id and stores each
 * at the array slot equal to the id's byte value. It then checks that no slot was filled twice and
 * that every defined id has an entry, so a lookup through the indexer is a single array access.
 */
using System;
using System.Linq;

public class FluidPrototype {
    public FluidPrototypeId id;
    public string englishName;
    public Vec3f color;
    public UnityEngine.Sprite sprite;
    public FluidPrototype(FluidPrototypeId id, Vec3f color=new Vec3f()) {
        this.id = id;
        this.englishName = id.ToString().ToLower();
        this.color = color;
        // For id Flux the name is "flux" and the sprite path is "Sprites/icon-flux"; a missing
        // icon is reported by that name.
        this.sprite = UnityEngine.Resources.Load<UnityEngine.Sprite>("Sprites/icon-"+this.id.ToString().ToLower());
	   SUtil.ReleaseAssert(this.sprite != null, "Can't find icon-" + this.id.ToString().ToLower());
    }
}

public class FluidPrototypes {
    public static FluidPrototypes instance;
    
    readonly FluidPrototype[] fluidPrototypes;

    /// <summary>
    /// The index is the id's byte value; a value at or past the table length throws.
    /// </summary>
    public FluidPrototype this[FluidPrototypeId id] {
        get {
            return this.fluidPrototypes[(byte)id];
        }
    }
    
    public FluidPrototypes() {
        // Order here doesn't matter, since each entry goes to its id's slot; None is listed too,
        // so it needs an icon like every other fluid.
        FluidPrototype[] prototypesToLoad = new FluidPrototype[] {
            // mats
            new FluidPrototype(FluidPrototypeId.None, new Vec3f(0.000f, 0.000f, 0.000f)),
            new FluidPrototype(FluidPrototypeId.Aether, new Vec3f(1.000f, 1.000f, 1.000f)),
            new FluidPrototype(FluidPrototypeId.Drift, new Vec3f(1.000f, 1.000f, 1.000f)),
            new FluidPrototype(FluidPrototypeId.Echo, new Vec3f(1.000f, 1.000f, 1.000f)),
            new FluidPrototype(FluidPrototypeId.Flux, new Vec3f(0.800f, 0.165f, 0.843f)),
            new FluidPrototype(FluidPrototypeId.Glimmer, new Vec3f(1.000f, 1.000f, 1.000f)),
            new FluidPrototype(FluidPrototypeId.Neurogel, new Vec3f(1.000f, 1.000f, 1.000f)),
            new FluidPrototype(FluidPrototypeId.Spark, new Vec3f(0.153f, 0.831f, 0.737f)),
            new FluidPrototype(FluidPrototypeId.Void, new Vec3f(1.000f, 1.000f, 1.000f)),
            new FluidPrototype(FluidPrototypeId.Matter, new Vec3f(0.827f, 0.973f, 0.000f)),
            new FluidPrototype(FluidPrototypeId.Sludge, new Vec3f(0.647f, 0.345f, 0.000f)),
            new FluidPrototype(FluidPrototypeId.Chunks, new Vec3f(1.000f, 0.537f, 0.000f)),
            new FluidPrototype(FluidPrototypeId.Gel, new Vec3f(1.000f, 0.655f, 0.000f)),
            new FluidPrototype(FluidPrototypeId.Filament, new Vec3f(1.000f, 0.718f, 0.184f)),
            new FluidPrototype(FluidPrototypeId.Nanites, new Vec3f(0.000f, 0.820f, 0.050f)),
            new FluidPrototype(FluidPrototypeId.Endo, new Vec3f(0.039f, 0.070f, 0.741f)),
            new FluidPrototype(FluidPrototypeId.Exo, new Vec3f(1.000f, 0.027f, 0.000f)),
        };
        
        // Sizes the table from the largest enum value, truncated to byte, plus one: if the highest
        // value were 16, the table holds 17 slots, and any gaps stay null.
        int maxFluidEntries = Enum.GetValues(typeof(FluidPrototypeId)).Cast<FluidPrototypeId>().Select(x=>(int)(byte)x).Max() + 1;
        this.fluidPrototypes = new FluidPrototype[maxFluidEntries];
        
        foreach (FluidPrototype fluidPrototype in prototypesToLoad) {
            // A second prototype with the same id finds this slot already filled.
            SUtil.ReleaseAssert(this.fluidPrototypes[(byte)fluidPrototype.id] == null, "");
            this.fluidPrototypes[(byte)fluidPrototype.id] = fluidPrototype;
        }
        
        // check for missing table entries
        for (byte i=0; i<maxFluidEntries; i++) {
            // Only values defined in the enum must be filled, so gaps in the numbering may stay
            // null.
            if (Enum.IsDefined(typeof(FluidPrototypeId), i)) {
                SUtil.ReleaseAssert(this.fluidPrototypes[i] != null, "");
            }
        }
    }
}
