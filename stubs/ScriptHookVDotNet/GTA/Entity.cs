// Stand-in for the game's script host API: entities (GTA.Entity, Ped, Vehicle) and blips, living in World.State.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public abstract class Entity
    {
        Vector3 position;

        internal Entity(Model model, Vector3 position, float heading)
        {
            Model = model;
            this.position = position;
            Heading = heading;
            Handle = World.State.NextHandle++;
            World.State.Entities.Add(this);
        }

        public int Handle { get; }
        public Model Model { get; internal set; }
        public virtual Vector3 Position { get => position; set => position = value; }
        public float Heading { get; set; }
        public int Health { get; set; } = 1000;
        public bool IsDead => Health <= 0;
        public bool IsAlive => !IsDead;
        public bool IsPersistent { get; set; }
        public bool IsPositionFrozen { get; set; }
        internal bool Deleted;
        /// <summary>Flags set by game functions the stand-in only records (keyed by the function's hash).</summary>
        internal Dictionary<ulong, object> Flags = new Dictionary<ulong, object>();

        /// <summary>Heading 0 faces +Y; headings turn anticlockwise.</summary>
        public Vector3 ForwardVector
        {
            // The vector is built from the heading alone, so it is always flat (Z 0); the game's
            // forward vector also follows the entity's pitch and roll.
            get { double r = Heading * System.Math.PI / 180; return new Vector3((float)-System.Math.Sin(r), (float)System.Math.Cos(r), 0f); }
        }

        public Vector3 RightVector => new Vector3(ForwardVector.Y, -ForwardVector.X, 0f);

        public bool Exists() => !Deleted;

        public bool IsInRange(Vector3 point, float range) => Position.DistanceTo(point) < range;

        public virtual void Delete()
        {
            if (Deleted) return;
            Deleted = true;
            World.State.Entities.Remove(this);
            foreach (Blip blip in World.State.Blips.Where(b => b.Entity == this).ToList()) blip.Delete();
        }

        /// <summary>No longer needed: the game may clean it up once the player is away; here it stays.</summary>
        public void MarkAsNoLongerNeeded() => IsPersistent = false;

        public Blip AddBlip() => new Blip(this, Position);

        internal string Describe() => $"{Model} at {Position}";
    }

    public sealed class Blip
    {
        Vector3 position;

        internal Blip(Entity entity, Vector3 position)
        {
            Entity = entity;
            this.position = position;
            World.State.Blips.Add(this);
        }

        internal Entity Entity { get; }
        public Vector3 Position { get => Entity?.Position ?? position; set => position = value; }
        public BlipSprite Sprite { get; set; } = (BlipSprite)1;
        public BlipColor Color { get; set; } = BlipColor.White;
        public string Name { get; set; } = "";
        public bool IsShortRange { get; set; }

        public bool Exists() => World.State.Blips.Contains(this);
        public void Delete() => World.State.Blips.Remove(this);

        public override string ToString() =>
            $"{Name} (sprite {(int)Sprite}, {(Enum.IsDefined(typeof(BlipColor), Color) ? Color.ToString() : "colour " + (int)Color)}) at {Position}";
    }
}
