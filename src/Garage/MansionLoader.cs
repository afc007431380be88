/*
 * Switches three hillside mansion sites, Tongva, Richman and Vinewood, between their base-world
 * map layers and their mansion layers by requesting and removing IPL groups through natives. Each
 * site loader runs the same sequence: enable instance priority mode, remove the originals, load
 * shared geometry and bounds, pick the generic or private interior, reset and optionally load
 * railings, then add private-only extras and an interior style. PatchMansionTerrainIfNeeded fills
 * or restores each site only when none of its mansion variant groups is active, so it leaves a
 * chosen variant alone. All requests and removals go through LoadIPL and UnloadIPL, which check
 * the active state first, so repeating a call does not re-request or re-remove a group.
 */
using GTA.Native;
using GTA.Math;

namespace Garage
{
    /// <summary>
    /// Holds no instance state; every member except the empty constructor is static, and the only
    /// shared state is the game's own IPL and interior state.
    /// </summary>
    public class MansionLoader
    {
        public MansionLoader() { }

        /// <summary>
        /// Returns whether the named IPL group is currently loaded; the presence checks in
        /// PatchMansionTerrainIfNeeded rely on it.
        /// </summary>
        public static bool IsIPLActive(string s) => Function.Call<bool>(GTA.Native.Hash.IS_IPL_ACTIVE, s);

        /// <summary>
        /// Safe to call more than once: each site is touched only while none of its variant groups
        /// is active, and every load skips groups that are already active.
        /// </summary>
        public static void PatchMansionTerrainIfNeeded()
        {
            // Loaded before any check and whatever variants exist, unlike the per-site groups
            // below.
            LoadIPL("m25_2_legacy_fixes");

            // Tongva: load the generic variant if no mansion variant is active
            if (
                !IsIPLActive("hei_ch1_09_mansion_shared") &&
                !IsIPLActive("hei_ch1_09_mansion_generic") &&
                !IsIPLActive("hei_ch1_09_mansion_private")
            )
            {
                // Tongva gets the generic mansion rather than its originals; the Premium railings
                // argument has no effect, because railings and extras load only for Private.
                LoadTongvaMansion(MansionType.Generic, RailingsType.Premium);
            }

            // Richman: restore the originals if no mansion variant is active
            if (
                !IsIPLActive("hei_ch1_06e_mansion_shared") &&
                !IsIPLActive("hei_ch1_06f_mansion_shared") &&
                !IsIPLActive("hei_ch1_roads_mansion") &&
                !IsIPLActive("hei_ch1_06e_mansion_generic") &&
                !IsIPLActive("hei_ch1_06e_mansion_private")
            )
            {
                // Reloads the four groups that LoadRichmanMansion removes, putting the site back
                // on the base map. Because hei_ch1_roads_mansion is in the condition, an active
                // mansion road group alone is enough to skip this restore.
                if (!IsIPLActive("hei_ch1_06e_mansion_original")) LoadIPL("hei_ch1_06e_mansion_original");
                if (!IsIPLActive("hei_ch1_06f_mansion_original")) LoadIPL("hei_ch1_06f_mansion_original");
                if (!IsIPLActive("hei_ch1_06e_props_original")) LoadIPL("hei_ch1_06e_props_original");
                if (!IsIPLActive("hei_ch1_roads_original")) LoadIPL("hei_ch1_roads_original");
            }

            // Vinewood: same pattern
            if (
                !IsIPLActive("apa_ch2_04_mansion_shared") &&
                !IsIPLActive("apa_ch2_04_mansion_generic") &&
                !IsIPLActive("apa_ch2_04_mansion_private")
            )
            {
                // Mirrors the three groups that LoadVinewoodMansion removes.
                if (!IsIPLActive("apa_ch2_04_mansion_original")) LoadIPL("apa_ch2_04_mansion_original");
                if (!IsIPLActive("apa_ch2_04_props_original")) LoadIPL("apa_ch2_04_props_original");
                // The grass IPL belongs to the originals: LoadVinewoodMansion removes it with them.
                if (!IsIPLActive("apa_ch2_04_mansion_grass")) LoadIPL("apa_ch2_04_mansion_grass");
            }
        }

        /// <summary>
        /// Puts all three sites into their generic variant; the Premium railings are not loaded,
        /// since generic skips railings.
        /// </summary>
        public static void LoadAllMansionsGeneric()
        {
            LoadTongvaMansion(MansionType.Generic, RailingsType.Premium);
            LoadRichmanMansion(MansionType.Generic, RailingsType.Premium);
            LoadVinewoodMansion(MansionType.Generic, RailingsType.Premium);
        }

        /// <summary>
        /// loadCustomizations matters only when mansionType is Private; a Generic call never loads
        /// extras or applies a style.
        /// </summary>
        public static void LoadTongvaMansion(MansionType mansionType, RailingsType railings, bool loadCustomizations = true)
        {
            // 1) Instance priority mode
            Function.Call(GTA.Native.Hash.SET_INSTANCE_PRIORITY_MODE, true);

            // 2) Remove base originals
            UnloadIPL("hei_ch1_09_mansion_original");
            // The originals must go before the mansion groups load, or both sets of geometry would
            // be present at the site.
            UnloadIPL("hei_ch1_09_props_original");

            // 3) Load shared and select interior variant
            LoadIPL("hei_ch1_09_mansion_shared");
            LoadIPL("hei_ch1_09_mansion_player_bounds");

            // Any value other than Generic, including an out-of-range cast, takes the Private
            // branch.
            if (mansionType == MansionType.Generic)
            {
                // Removing the opposite variant first means that switching from private to generic
                // does not leave both interiors active.
                UnloadIPL("hei_ch1_09_mansion_private");
                LoadIPL("hei_ch1_09_mansion_generic");
                LoadIPL("hei_ch1_09_mansion_shutters");
            }
            else
            {
                // The shutters belong to the generic variant, so they are removed together with it
                // when switching to private.
                UnloadIPL("hei_ch1_09_mansion_generic");
                UnloadIPL("hei_ch1_09_mansion_shutters");
                LoadIPL("hei_ch1_09_mansion_private");
                LoadIPL("m25_2_ch1_09_mansion_interior_a");
                LoadIPL("m25_2_ch1_09_mansion_interior_b");
                LoadIPL("m25_2_ch1_09_mansion_interior_c");
            }

            // 4) Railings (Tongva private only)
            UnloadIPL("hei_ch1_09_mansion_railings_m");
            // Both railing groups are removed on every call, so changing from Modern to Premium,
            // or to Generic, leaves no stale railings; RailingsType.None ends with neither.
            UnloadIPL("hei_ch1_09_mansion_railings_p");
            if (mansionType == MansionType.Private)
            {
                // Modern loads the _m group and Premium the _p group; None matches neither branch.
                if (railings == RailingsType.Modern) LoadIPL("hei_ch1_09_mansion_railings_m");
                else if (railings == RailingsType.Premium) LoadIPL("hei_ch1_09_mansion_railings_p");
            }

            // 5) Extras
            if (mansionType == MansionType.Private && loadCustomizations)
            {
                LoadIPL("hei_ch1_09_mansion_furniture");
                LoadIPL("hei_ch1_09_mansion_firepit");
                LoadIPL("m25_2_tongva_mansion_gym");
                LoadIPL("m25_2_tongva_dog_house");
                // Already active if PatchMansionTerrainIfNeeded ran, in which case LoadIPL does
                // nothing.
                LoadIPL("m25_2_legacy_fixes");

                // Uses the default Coastal style; it silently does nothing if no interior is found
                // at the site's coordinates.
                ApplyMansionStyle(MansionLocation.Tongva);
            }

            // Must stay equal to the Tongva coordinates in ApplyMansionStyle.
            Vector3 pos = new Vector3(-2586.065f, 1909.995f, 166.37f);
            // Both natives are called by hash with the site coordinates after all IPL changes, on
            // every call, whatever the type.
            Function.Call((GTA.Native.Hash)0x07503F7948F491A7, pos.X, pos.Y, pos.Z);
            Function.Call((GTA.Native.Hash)0x4448EB75B4904BDB, pos.X, pos.Y, pos.Z);
        }

        /// <summary>
        /// Same sequence as LoadTongvaMansion, except that it also swaps a second shared block
        /// (06f) and the road group, and the private variant has four interior parts.
        /// </summary>
        public static void LoadRichmanMansion(MansionType mansionType, RailingsType railings, bool loadCustomizations = true)
        {
            // instance priority mode
            Function.Call(GTA.Native.Hash.SET_INSTANCE_PRIORITY_MODE, true);

            // unload originals
            UnloadIPL("hei_ch1_06e_mansion_original");
            UnloadIPL("hei_ch1_06f_mansion_original");
            UnloadIPL("hei_ch1_06e_props_original");
            UnloadIPL("hei_ch1_roads_original");

            // base shared + bounds + roads
            LoadIPL("hei_ch1_06e_mansion_shared");
            LoadIPL("hei_ch1_06f_mansion_shared");
            // Replaces hei_ch1_roads_original, removed above.
            LoadIPL("hei_ch1_roads_mansion");
            LoadIPL("hei_ch1_06e_mansion_player_bounds");

            if (mansionType == MansionType.Generic)
            {
                UnloadIPL("hei_ch1_06e_mansion_private");
                LoadIPL("hei_ch1_06e_mansion_generic");
                LoadIPL("hei_ch1_06e_mansion_shutters");
            }
            else
            {
                UnloadIPL("hei_ch1_06e_mansion_generic");
                UnloadIPL("hei_ch1_06e_mansion_shutters");
                LoadIPL("hei_ch1_06e_mansion_private");
                LoadIPL("m25_2_ch1_06e_mansion_interior_a");
                LoadIPL("m25_2_ch1_06e_mansion_interior_b");
                LoadIPL("m25_2_ch1_06e_mansion_interior_c");
                // The fourth interior part exists only at Richman; the other sites load parts a to
                // c.
                LoadIPL("m25_2_ch1_06e_mansion_interior_d");
            }

            // railings
            UnloadIPL("hei_ch1_06e_mansion_railings_m");
            UnloadIPL("hei_ch1_06e_mansion_railings_p");
            if (mansionType == MansionType.Private)
            {
                if (railings == RailingsType.Modern) LoadIPL("hei_ch1_06e_mansion_railings_m");
                else if (railings == RailingsType.Premium) LoadIPL("hei_ch1_06e_mansion_railings_p");
            }

            // extras
            if (mansionType == MansionType.Private && loadCustomizations)
            {
                LoadIPL("hei_ch1_06e_mansion_furniture");
                LoadIPL("hei_ch1_06e_mansion_firepit");
                // These gym and dog-house names carry no location prefix, unlike the tongva_ and
                // east_ sets at the other sites.
                LoadIPL("m25_2_mansion_gym");
                LoadIPL("m25_2_dog_house");
                LoadIPL("m25_2_legacy_fixes");

                ApplyMansionStyle(MansionLocation.Richman);
            }

            // Must stay equal to the Richman coordinates in ApplyMansionStyle.
            Vector3 pos = new Vector3(-1666.36f, 478.92f, 128.22f);
            Function.Call((GTA.Native.Hash)0x07503F7948F491A7, pos.X, pos.Y, pos.Z);
            Function.Call((GTA.Native.Hash)0x4448EB75B4904BDB, pos.X, pos.Y, pos.Z);
        }

        /// <summary>
        /// Same sequence as LoadTongvaMansion, except that it also removes the grass group along
        /// with the originals.
        /// </summary>
        public static void LoadVinewoodMansion(MansionType mansionType, RailingsType railings, bool loadCustomizations = true)
        {
            // instance priority mode
            Function.Call(GTA.Native.Hash.SET_INSTANCE_PRIORITY_MODE, true);

            // Remove the base mansion + its props + the grass shader
            UnloadIPL("apa_ch2_04_mansion_original");
            UnloadIPL("apa_ch2_04_props_original");
            // PatchMansionTerrainIfNeeded restores this group when it restores the originals, so
            // the two lists must stay in step.
            UnloadIPL("apa_ch2_04_mansion_grass");

            // Base shared geometry and bounds
            LoadIPL("apa_ch2_04_mansion_shared");
            LoadIPL("apa_ch2_04_mansion_player_bounds");

            // Generic vs Private interior
            if (mansionType == MansionType.Generic)
            {
                UnloadIPL("apa_ch2_04_mansion_private");
                LoadIPL("apa_ch2_04_mansion_generic");
                LoadIPL("apa_ch2_04_mansion_shutters");
            }
            else
            {
                UnloadIPL("apa_ch2_04_mansion_generic");
                UnloadIPL("apa_ch2_04_mansion_shutters");

                // The private variant loads three interior parts, a to c.
                LoadIPL("apa_ch2_04_mansion_private");
                LoadIPL("m25_2_ch2_04_mansion_interior_a");
                LoadIPL("m25_2_ch2_04_mansion_interior_b");
                LoadIPL("m25_2_ch2_04_mansion_interior_c");
            }

            // Railings (private only)
            UnloadIPL("apa_ch2_04_mansion_railings_m");
            UnloadIPL("apa_ch2_04_mansion_railings_p");
            if (mansionType == MansionType.Private)
            {
                if (railings == RailingsType.Modern)
                    LoadIPL("apa_ch2_04_mansion_railings_m");
                else if (railings == RailingsType.Premium)
                    LoadIPL("apa_ch2_04_mansion_railings_p");
            }

            // Extras (private only)
            if (mansionType == MansionType.Private && loadCustomizations)
            {
                LoadIPL("apa_ch2_04_mansion_furniture");
                LoadIPL("apa_ch2_04_mansion_firepit");

                // Vinewood gym/dog-house set
                LoadIPL("m25_2_east_mansion_gym");
                LoadIPL("m25_2_east_dog_house");

                LoadIPL("m25_2_legacy_fixes");

                ApplyMansionStyle(MansionLocation.Vinewood);
            }

            // Must stay equal to the final else branch in ApplyMansionStyle.
            Vector3 pos = new Vector3(539.7012f, 749.089f, 201.36f);
            Function.Call((GTA.Native.Hash)0x07503F7948F491A7, pos.X, pos.Y, pos.Z);
            Function.Call((GTA.Native.Hash)0x4448EB75B4904BDB, pos.X, pos.Y, pos.Z);
        }



        /// <summary>
        /// Finds the interior at the site, deactivates every style set in the clear list, then
        /// activates step collision, the chosen style's sets and the common sets, and refreshes.
        /// With the default Coastal it activates SET_ART_COASTAL, SET_STYLE_CALI, SET_ELEV_CALI and
        /// SET_STYLE_CALI_TINT, then the three common sets.
        /// </summary>
        public static void ApplyMansionStyle(MansionLocation loc, MansionStyle style = MansionStyle.Coastal)
        {
            Vector3 pos;
            // Every location other than Tongva or Richman, including an out-of-range cast, falls
            // through to the Vinewood coordinates.
            if (loc == MansionLocation.Tongva) pos = new Vector3(-2586.065f, 1909.995f, 166.37f);
            else if (loc == MansionLocation.Richman) pos = new Vector3(-1666.36f, 478.92f, 128.22f);
            else pos = new Vector3(539.7012f, 749.089f, 201.36f);

            int int_id = Function.Call<int>(GTA.Native.Hash.GET_INTERIOR_AT_COORDS, pos.X, pos.Y, pos.Z);
            // A result of 0 means no interior was found at the point, and in that case no entity
            // set is changed.
            if (int_id == 0) return;

            // clear styles
            string[] ARR_CLEAR = {
                "SET_STYLE_CALI","SET_STYLE_CALI_TINT","SET_STYLE_HOLLY","SET_STYLE_LOFT",
                "SET_STYLE_LOFT_TINT","SET_STYLE_REG_TINT","SET_ELEV_LOFT","SET_ELEV_CALI",
                "SET_ELEV_HOLLY","SET_ART_LOFT","SET_ART_COASTAL","SET_ART_REGENCY",
                "SET_WALLPAPER_COASTAL","SET_WALLPAPER_DECO","SET_WALLPAPER_POPART",
                "SET_WALLPAPER_RUSTIC","SET_WALLPAPER_SAFARI","SET_WALLPAPER_SUBTLE"
            };


            // Clearing first makes a style switch replace the previous sets rather than stack on
            // them; SET_WALLPAPER_COASTAL is cleared here and then reactivated below.
            foreach (string s in ARR_CLEAR) Function.Call(GTA.Native.Hash.DEACTIVATE_INTERIOR_ENTITY_SET, int_id, s);
            // Activated for every style, including values that match none of the branches below.
            Function.Call(GTA.Native.Hash.ACTIVATE_INTERIOR_ENTITY_SET, int_id, "SET_STEP_COLLISION");

            // apply style
            if (style == MansionStyle.Loft)
            {
                // Loft is the only style that also activates SET_AFTERPARTY.
                Function.Call(GTA.Native.Hash.ACTIVATE_INTERIOR_ENTITY_SET, int_id, "SET_ART_LOFT");
                Function.Call(GTA.Native.Hash.ACTIVATE_INTERIOR_ENTITY_SET, int_id, "SET_AFTERPARTY");
                Function.Call(GTA.Native.Hash.ACTIVATE_INTERIOR_ENTITY_SET, int_id, "SET_STYLE_LOFT");
                Function.Call(GTA.Native.Hash.ACTIVATE_INTERIOR_ENTITY_SET, int_id, "SET_ELEV_LOFT");
                Function.Call(GTA.Native.Hash.ACTIVATE_INTERIOR_ENTITY_SET, int_id, "SET_STYLE_LOFT_TINT");
                Function.Call(GTA.Native.Hash.SET_INTERIOR_ENTITY_SET_TINT_INDEX, int_id, "SET_STYLE_LOFT_TINT");
            }
            else if (style == MansionStyle.Coastal)
            {
                Function.Call(GTA.Native.Hash.ACTIVATE_INTERIOR_ENTITY_SET, int_id, "SET_ART_COASTAL");
                Function.Call(GTA.Native.Hash.ACTIVATE_INTERIOR_ENTITY_SET, int_id, "SET_STYLE_CALI");
                Function.Call(GTA.Native.Hash.ACTIVATE_INTERIOR_ENTITY_SET, int_id, "SET_ELEV_CALI");
                Function.Call(GTA.Native.Hash.ACTIVATE_INTERIOR_ENTITY_SET, int_id, "SET_STYLE_CALI_TINT");
                Function.Call(GTA.Native.Hash.SET_INTERIOR_ENTITY_SET_TINT_INDEX, int_id, "SET_STYLE_CALI_TINT");
            }
            else if (style == MansionStyle.Rich)
            {
                Function.Call(GTA.Native.Hash.ACTIVATE_INTERIOR_ENTITY_SET, int_id, "SET_ART_REGENCY");
                Function.Call(GTA.Native.Hash.ACTIVATE_INTERIOR_ENTITY_SET, int_id, "SET_STYLE_HOLLY");
                Function.Call(GTA.Native.Hash.ACTIVATE_INTERIOR_ENTITY_SET, int_id, "SET_ELEV_HOLLY");
                Function.Call(GTA.Native.Hash.ACTIVATE_INTERIOR_ENTITY_SET, int_id, "SET_STYLE_REG_TINT");
                Function.Call(GTA.Native.Hash.SET_INTERIOR_ENTITY_SET_TINT_INDEX, int_id, "SET_STYLE_REG_TINT");
            }

            // always coastal wallpaper etc.
            Function.Call(GTA.Native.Hash.ACTIVATE_INTERIOR_ENTITY_SET, int_id, "SET_WALLPAPER_COASTAL");
            Function.Call(GTA.Native.Hash.ACTIVATE_INTERIOR_ENTITY_SET, int_id, "SET_SHELVING_PLANTER");
            Function.Call(GTA.Native.Hash.ACTIVATE_INTERIOR_ENTITY_SET, int_id, "SET_TROPHY_SHELVES");
            // Comes after all set changes so that the interior shows the final combination.
            Function.Call(GTA.Native.Hash.REFRESH_INTERIOR, int_id);
        }

        /// <summary>
        /// Requests only when the group is inactive, so repeated loads are no-ops.
        /// </summary>
        public static void LoadIPL(string name)
        {
            if (!Function.Call<bool>(GTA.Native.Hash.IS_IPL_ACTIVE, name))
                Function.Call(GTA.Native.Hash.REQUEST_IPL, name);
        }
        /// <summary>
        /// Removes only when the group is active, so unloading an absent group does nothing.
        /// </summary>
        public static void UnloadIPL(string name)
        {
            if (Function.Call<bool>(GTA.Native.Hash.IS_IPL_ACTIVE, name))
                Function.Call(GTA.Native.Hash.REMOVE_IPL, name);
        }

        /// <summary>
        /// Generic selects the shared-furnished interior with shutters; Private selects the private
        /// interior and allows railings and extras.
        /// </summary>
        public enum MansionType { Generic, Private }
        /// <summary>
        /// None is valid even for Private and results in no railing group.
        /// </summary>
        public enum RailingsType { None, Modern, Premium }
        /// <summary>
        /// ApplyMansionStyle maps these values to the same coordinates that each loader uses.
        /// </summary>
        public enum MansionLocation { Tongva, Richman, Vinewood }
        /// <summary>
        /// Coastal is the default in ApplyMansionStyle and the only style the loaders apply.
        /// </summary>
        public enum MansionStyle { Loft, Coastal, Rich }
    }
}
