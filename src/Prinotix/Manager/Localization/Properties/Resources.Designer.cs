namespace Prinotix.Manager.Localization.Properties
{
    using System;

    /// <summary>
    ///   A strongly-typed resource class
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public partial class Resources
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Prinotix.Manager.Localization.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                if ((object.ReferenceEquals(resourceCulture, value) == false))
                {
                    resourceCulture = value;
                    LocaleChanged?.Invoke(null, EventArgs.Empty);
                }
            }
        }

        public static event EventHandler LocaleChanged;

        public static string About_ChangelogTab
        {
            get
            {
                return ResourceManager.GetString("About_ChangelogTab", resourceCulture);
            }
        }

        public static string About_CopyrightWord
        {
            get
            {
                return ResourceManager.GetString("About_CopyrightWord", resourceCulture);
            }
        }

        public static string About_CreatedColon
        {
            get
            {
                return ResourceManager.GetString("About_CreatedColon", resourceCulture);
            }
        }

        public static string About_CreatedLabel
        {
            get
            {
                return ResourceManager.GetString("About_CreatedLabel", resourceCulture);
            }
        }

        public static string About_EmailLabel
        {
            get
            {
                return ResourceManager.GetString("About_EmailLabel", resourceCulture);
            }
        }

        public static string About_EuRegistration
        {
            get
            {
                return ResourceManager.GetString("About_EuRegistration", resourceCulture);
            }
        }

        public static string About_ForumLabel
        {
            get
            {
                return ResourceManager.GetString("About_ForumLabel", resourceCulture);
            }
        }

        public static string About_GeneralTab
        {
            get
            {
                return ResourceManager.GetString("About_GeneralTab", resourceCulture);
            }
        }

        public static string About_LocationLabel
        {
            get
            {
                return ResourceManager.GetString("About_LocationLabel", resourceCulture);
            }
        }

        public static string About_ModifiedColon
        {
            get
            {
                return ResourceManager.GetString("About_ModifiedColon", resourceCulture);
            }
        }

        public static string About_ModifiedLabel
        {
            get
            {
                return ResourceManager.GetString("About_ModifiedLabel", resourceCulture);
            }
        }

        public static string About_Ok
        {
            get
            {
                return ResourceManager.GetString("About_Ok", resourceCulture);
            }
        }

        public static string About_SocialLabel
        {
            get
            {
                return ResourceManager.GetString("About_SocialLabel", resourceCulture);
            }
        }

        public static string About_TitleFormat
        {
            get
            {
                return ResourceManager.GetString("About_TitleFormat", resourceCulture);
            }
        }

        public static string About_TrademarkSuffix
        {
            get
            {
                return ResourceManager.GetString("About_TrademarkSuffix", resourceCulture);
            }
        }

        public static string About_VersionLabel
        {
            get
            {
                return ResourceManager.GetString("About_VersionLabel", resourceCulture);
            }
        }

        public static string About_WebsiteLabel
        {
            get
            {
                return ResourceManager.GetString("About_WebsiteLabel", resourceCulture);
            }
        }

        public static string AiCategory_accessories
        {
            get
            {
                return ResourceManager.GetString("AiCategory_accessories", resourceCulture);
            }
        }

        public static string AiCategory_ai
        {
            get
            {
                return ResourceManager.GetString("AiCategory_ai", resourceCulture);
            }
        }

        public static string AiCategory_aircraft
        {
            get
            {
                return ResourceManager.GetString("AiCategory_aircraft", resourceCulture);
            }
        }

        public static string AiCategory_airplanes
        {
            get
            {
                return ResourceManager.GetString("AiCategory_airplanes", resourceCulture);
            }
        }

        public static string AiCategory_appliances
        {
            get
            {
                return ResourceManager.GetString("AiCategory_appliances", resourceCulture);
            }
        }

        public static string AiCategory_aquatic_animals
        {
            get
            {
                return ResourceManager.GetString("AiCategory_aquatic_animals", resourceCulture);
            }
        }

        public static string AiCategory_architectural_elements
        {
            get
            {
                return ResourceManager.GetString("AiCategory_architectural_elements", resourceCulture);
            }
        }

        public static string AiCategory_architectural_moldings
        {
            get
            {
                return ResourceManager.GetString("AiCategory_architectural_moldings", resourceCulture);
            }
        }

        public static string AiCategory_armchairs
        {
            get
            {
                return ResourceManager.GetString("AiCategory_armchairs", resourceCulture);
            }
        }

        public static string AiCategory_art_deco
        {
            get
            {
                return ResourceManager.GetString("AiCategory_art_deco", resourceCulture);
            }
        }

        public static string AiCategory_audio_equipment
        {
            get
            {
                return ResourceManager.GetString("AiCategory_audio_equipment", resourceCulture);
            }
        }

        public static string AiCategory_bar_counters
        {
            get
            {
                return ResourceManager.GetString("AiCategory_bar_counters", resourceCulture);
            }
        }

        public static string AiCategory_barbecue_and_grill
        {
            get
            {
                return ResourceManager.GetString("AiCategory_barbecue_and_grill", resourceCulture);
            }
        }

        public static string AiCategory_bathroom
        {
            get
            {
                return ResourceManager.GetString("AiCategory_bathroom", resourceCulture);
            }
        }

        public static string AiCategory_bathroom_accessories
        {
            get
            {
                return ResourceManager.GetString("AiCategory_bathroom_accessories", resourceCulture);
            }
        }

        public static string AiCategory_bathroom_faucets
        {
            get
            {
                return ResourceManager.GetString("AiCategory_bathroom_faucets", resourceCulture);
            }
        }

        public static string AiCategory_bathroom_furniture
        {
            get
            {
                return ResourceManager.GetString("AiCategory_bathroom_furniture", resourceCulture);
            }
        }

        public static string AiCategory_bathtubs
        {
            get
            {
                return ResourceManager.GetString("AiCategory_bathtubs", resourceCulture);
            }
        }

        public static string AiCategory_bbq_grills
        {
            get
            {
                return ResourceManager.GetString("AiCategory_bbq_grills", resourceCulture);
            }
        }

        public static string AiCategory_beauty_salon_fixtures
        {
            get
            {
                return ResourceManager.GetString("AiCategory_beauty_salon_fixtures", resourceCulture);
            }
        }

        public static string AiCategory_bedroom
        {
            get
            {
                return ResourceManager.GetString("AiCategory_bedroom", resourceCulture);
            }
        }

        public static string AiCategory_beds
        {
            get
            {
                return ResourceManager.GetString("AiCategory_beds", resourceCulture);
            }
        }

        public static string AiCategory_benches
        {
            get
            {
                return ResourceManager.GetString("AiCategory_benches", resourceCulture);
            }
        }

        public static string AiCategory_beverages
        {
            get
            {
                return ResourceManager.GetString("AiCategory_beverages", resourceCulture);
            }
        }

        public static string AiCategory_billiards
        {
            get
            {
                return ResourceManager.GetString("AiCategory_billiards", resourceCulture);
            }
        }

        public static string AiCategory_birds
        {
            get
            {
                return ResourceManager.GetString("AiCategory_birds", resourceCulture);
            }
        }

        public static string AiCategory_boats
        {
            get
            {
                return ResourceManager.GetString("AiCategory_boats", resourceCulture);
            }
        }

        public static string AiCategory_boats_ships
        {
            get
            {
                return ResourceManager.GetString("AiCategory_boats_ships", resourceCulture);
            }
        }

        public static string AiCategory_books
        {
            get
            {
                return ResourceManager.GetString("AiCategory_books", resourceCulture);
            }
        }

        public static string AiCategory_books_magazines
        {
            get
            {
                return ResourceManager.GetString("AiCategory_books_magazines", resourceCulture);
            }
        }

        public static string AiCategory_brands
        {
            get
            {
                return ResourceManager.GetString("AiCategory_brands", resourceCulture);
            }
        }

        public static string AiCategory_building_accessories
        {
            get
            {
                return ResourceManager.GetString("AiCategory_building_accessories", resourceCulture);
            }
        }

        public static string AiCategory_buildings
        {
            get
            {
                return ResourceManager.GetString("AiCategory_buildings", resourceCulture);
            }
        }

        public static string AiCategory_buses
        {
            get
            {
                return ResourceManager.GetString("AiCategory_buses", resourceCulture);
            }
        }

        public static string AiCategory_bushes_shrubs
        {
            get
            {
                return ResourceManager.GetString("AiCategory_bushes_shrubs", resourceCulture);
            }
        }

        public static string AiCategory_by_style
        {
            get
            {
                return ResourceManager.GetString("AiCategory_by_style", resourceCulture);
            }
        }

        public static string AiCategory_carpets
        {
            get
            {
                return ResourceManager.GetString("AiCategory_carpets", resourceCulture);
            }
        }

        public static string AiCategory_cars
        {
            get
            {
                return ResourceManager.GetString("AiCategory_cars", resourceCulture);
            }
        }

        public static string AiCategory_catering_equipment
        {
            get
            {
                return ResourceManager.GetString("AiCategory_catering_equipment", resourceCulture);
            }
        }

        public static string AiCategory_ceiling
        {
            get
            {
                return ResourceManager.GetString("AiCategory_ceiling", resourceCulture);
            }
        }

        public static string AiCategory_ceiling_lights
        {
            get
            {
                return ResourceManager.GetString("AiCategory_ceiling_lights", resourceCulture);
            }
        }

        public static string AiCategory_chairs
        {
            get
            {
                return ResourceManager.GetString("AiCategory_chairs", resourceCulture);
            }
        }

        public static string AiCategory_characters
        {
            get
            {
                return ResourceManager.GetString("AiCategory_characters", resourceCulture);
            }
        }

        public static string AiCategory_checkout_counters
        {
            get
            {
                return ResourceManager.GetString("AiCategory_checkout_counters", resourceCulture);
            }
        }

        public static string AiCategory_classic
        {
            get
            {
                return ResourceManager.GetString("AiCategory_classic", resourceCulture);
            }
        }

        public static string AiCategory_classic_furniture
        {
            get
            {
                return ResourceManager.GetString("AiCategory_classic_furniture", resourceCulture);
            }
        }

        public static string AiCategory_classic_lights
        {
            get
            {
                return ResourceManager.GetString("AiCategory_classic_lights", resourceCulture);
            }
        }

        public static string AiCategory_clocks
        {
            get
            {
                return ResourceManager.GetString("AiCategory_clocks", resourceCulture);
            }
        }

        public static string AiCategory_clothing_footwear
        {
            get
            {
                return ResourceManager.GetString("AiCategory_clothing_footwear", resourceCulture);
            }
        }

        public static string AiCategory_clothing_racks
        {
            get
            {
                return ResourceManager.GetString("AiCategory_clothing_racks", resourceCulture);
            }
        }

        public static string AiCategory_coffee_tables
        {
            get
            {
                return ResourceManager.GetString("AiCategory_coffee_tables", resourceCulture);
            }
        }

        public static string AiCategory_columns_and_arches
        {
            get
            {
                return ResourceManager.GetString("AiCategory_columns_and_arches", resourceCulture);
            }
        }

        public static string AiCategory_columns_arches
        {
            get
            {
                return ResourceManager.GetString("AiCategory_columns_arches", resourceCulture);
            }
        }

        public static string AiCategory_commercial
        {
            get
            {
                return ResourceManager.GetString("AiCategory_commercial", resourceCulture);
            }
        }

        public static string AiCategory_commercial_building
        {
            get
            {
                return ResourceManager.GetString("AiCategory_commercial_building", resourceCulture);
            }
        }

        public static string AiCategory_commercial_industrial
        {
            get
            {
                return ResourceManager.GetString("AiCategory_commercial_industrial", resourceCulture);
            }
        }

        public static string AiCategory_commercial_other
        {
            get
            {
                return ResourceManager.GetString("AiCategory_commercial_other", resourceCulture);
            }
        }

        public static string AiCategory_computers
        {
            get
            {
                return ResourceManager.GetString("AiCategory_computers", resourceCulture);
            }
        }

        public static string AiCategory_conference_tables
        {
            get
            {
                return ResourceManager.GetString("AiCategory_conference_tables", resourceCulture);
            }
        }

        public static string AiCategory_console_tables
        {
            get
            {
                return ResourceManager.GetString("AiCategory_console_tables", resourceCulture);
            }
        }

        public static string AiCategory_cranes
        {
            get
            {
                return ResourceManager.GetString("AiCategory_cranes", resourceCulture);
            }
        }

        public static string AiCategory_curtains
        {
            get
            {
                return ResourceManager.GetString("AiCategory_curtains", resourceCulture);
            }
        }

        public static string AiCategory_cutlery
        {
            get
            {
                return ResourceManager.GetString("AiCategory_cutlery", resourceCulture);
            }
        }

        public static string AiCategory_decor_props
        {
            get
            {
                return ResourceManager.GetString("AiCategory_decor_props", resourceCulture);
            }
        }

        public static string AiCategory_decorative_objects
        {
            get
            {
                return ResourceManager.GetString("AiCategory_decorative_objects", resourceCulture);
            }
        }

        public static string AiCategory_decorative_plaster_elements
        {
            get
            {
                return ResourceManager.GetString("AiCategory_decorative_plaster_elements", resourceCulture);
            }
        }

        public static string AiCategory_desk_games
        {
            get
            {
                return ResourceManager.GetString("AiCategory_desk_games", resourceCulture);
            }
        }

        public static string AiCategory_dining_chairs
        {
            get
            {
                return ResourceManager.GetString("AiCategory_dining_chairs", resourceCulture);
            }
        }

        public static string AiCategory_dining_furniture
        {
            get
            {
                return ResourceManager.GetString("AiCategory_dining_furniture", resourceCulture);
            }
        }

        public static string AiCategory_dining_tables
        {
            get
            {
                return ResourceManager.GetString("AiCategory_dining_tables", resourceCulture);
            }
        }

        public static string AiCategory_display_cabinets
        {
            get
            {
                return ResourceManager.GetString("AiCategory_display_cabinets", resourceCulture);
            }
        }

        public static string AiCategory_doors
        {
            get
            {
                return ResourceManager.GetString("AiCategory_doors", resourceCulture);
            }
        }

        public static string AiCategory_dressers
        {
            get
            {
                return ResourceManager.GetString("AiCategory_dressers", resourceCulture);
            }
        }

        public static string AiCategory_dressers_wardrobes
        {
            get
            {
                return ResourceManager.GetString("AiCategory_dressers_wardrobes", resourceCulture);
            }
        }

        public static string AiCategory_electronics
        {
            get
            {
                return ResourceManager.GetString("AiCategory_electronics", resourceCulture);
            }
        }

        public static string AiCategory_entryway_furniture
        {
            get
            {
                return ResourceManager.GetString("AiCategory_entryway_furniture", resourceCulture);
            }
        }

        public static string AiCategory_equipment
        {
            get
            {
                return ResourceManager.GetString("AiCategory_equipment", resourceCulture);
            }
        }

        public static string AiCategory_exercise_equipment
        {
            get
            {
                return ResourceManager.GetString("AiCategory_exercise_equipment", resourceCulture);
            }
        }

        public static string AiCategory_fantasy_creatures
        {
            get
            {
                return ResourceManager.GetString("AiCategory_fantasy_creatures", resourceCulture);
            }
        }

        public static string AiCategory_fashion_accessories
        {
            get
            {
                return ResourceManager.GetString("AiCategory_fashion_accessories", resourceCulture);
            }
        }

        public static string AiCategory_fauna
        {
            get
            {
                return ResourceManager.GetString("AiCategory_fauna", resourceCulture);
            }
        }

        public static string AiCategory_fences_and_barriers
        {
            get
            {
                return ResourceManager.GetString("AiCategory_fences_and_barriers", resourceCulture);
            }
        }

        public static string AiCategory_fences_barriers
        {
            get
            {
                return ResourceManager.GetString("AiCategory_fences_barriers", resourceCulture);
            }
        }

        public static string AiCategory_fireplaces
        {
            get
            {
                return ResourceManager.GetString("AiCategory_fireplaces", resourceCulture);
            }
        }

        public static string AiCategory_fitowalls
        {
            get
            {
                return ResourceManager.GetString("AiCategory_fitowalls", resourceCulture);
            }
        }

        public static string AiCategory_floor
        {
            get
            {
                return ResourceManager.GetString("AiCategory_floor", resourceCulture);
            }
        }

        public static string AiCategory_floor_lamps
        {
            get
            {
                return ResourceManager.GetString("AiCategory_floor_lamps", resourceCulture);
            }
        }

        public static string AiCategory_flora
        {
            get
            {
                return ResourceManager.GetString("AiCategory_flora", resourceCulture);
            }
        }

        public static string AiCategory_flora_fauna
        {
            get
            {
                return ResourceManager.GetString("AiCategory_flora_fauna", resourceCulture);
            }
        }

        public static string AiCategory_flowers
        {
            get
            {
                return ResourceManager.GetString("AiCategory_flowers", resourceCulture);
            }
        }

        public static string AiCategory_flowers_bouquets
        {
            get
            {
                return ResourceManager.GetString("AiCategory_flowers_bouquets", resourceCulture);
            }
        }

        public static string AiCategory_food
        {
            get
            {
                return ResourceManager.GetString("AiCategory_food", resourceCulture);
            }
        }

        public static string AiCategory_food_drinks
        {
            get
            {
                return ResourceManager.GetString("AiCategory_food_drinks", resourceCulture);
            }
        }

        public static string AiCategory_footwear
        {
            get
            {
                return ResourceManager.GetString("AiCategory_footwear", resourceCulture);
            }
        }

        public static string AiCategory_frames
        {
            get
            {
                return ResourceManager.GetString("AiCategory_frames", resourceCulture);
            }
        }

        public static string AiCategory_frescoes
        {
            get
            {
                return ResourceManager.GetString("AiCategory_frescoes", resourceCulture);
            }
        }

        public static string AiCategory_furniture
        {
            get
            {
                return ResourceManager.GetString("AiCategory_furniture", resourceCulture);
            }
        }

        public static string AiCategory_furniture_for_children
        {
            get
            {
                return ResourceManager.GetString("AiCategory_furniture_for_children", resourceCulture);
            }
        }

        public static string AiCategory_furniture_lighting
        {
            get
            {
                return ResourceManager.GetString("AiCategory_furniture_lighting", resourceCulture);
            }
        }

        public static string AiCategory_garments
        {
            get
            {
                return ResourceManager.GetString("AiCategory_garments", resourceCulture);
            }
        }

        public static string AiCategory_grass_and_groundcover
        {
            get
            {
                return ResourceManager.GetString("AiCategory_grass_and_groundcover", resourceCulture);
            }
        }

        public static string AiCategory_grass_groundcover
        {
            get
            {
                return ResourceManager.GetString("AiCategory_grass_groundcover", resourceCulture);
            }
        }

        public static string AiCategory_helicopters_and_drones
        {
            get
            {
                return ResourceManager.GetString("AiCategory_helicopters_and_drones", resourceCulture);
            }
        }

        public static string AiCategory_historical_building
        {
            get
            {
                return ResourceManager.GetString("AiCategory_historical_building", resourceCulture);
            }
        }

        public static string AiCategory_historical_landmarks
        {
            get
            {
                return ResourceManager.GetString("AiCategory_historical_landmarks", resourceCulture);
            }
        }

        public static string AiCategory_home_appliances
        {
            get
            {
                return ResourceManager.GetString("AiCategory_home_appliances", resourceCulture);
            }
        }

        public static string AiCategory_houseplants
        {
            get
            {
                return ResourceManager.GetString("AiCategory_houseplants", resourceCulture);
            }
        }

        public static string AiCategory_humans
        {
            get
            {
                return ResourceManager.GetString("AiCategory_humans", resourceCulture);
            }
        }

        public static string AiCategory_indoor
        {
            get
            {
                return ResourceManager.GetString("AiCategory_indoor", resourceCulture);
            }
        }

        public static string AiCategory_indoor_benches
        {
            get
            {
                return ResourceManager.GetString("AiCategory_indoor_benches", resourceCulture);
            }
        }

        public static string AiCategory_industrial
        {
            get
            {
                return ResourceManager.GetString("AiCategory_industrial", resourceCulture);
            }
        }

        public static string AiCategory_industrial_building
        {
            get
            {
                return ResourceManager.GetString("AiCategory_industrial_building", resourceCulture);
            }
        }

        public static string AiCategory_industrial_furniture
        {
            get
            {
                return ResourceManager.GetString("AiCategory_industrial_furniture", resourceCulture);
            }
        }

        public static string AiCategory_industrial_lights
        {
            get
            {
                return ResourceManager.GetString("AiCategory_industrial_lights", resourceCulture);
            }
        }

        public static string AiCategory_insects
        {
            get
            {
                return ResourceManager.GetString("AiCategory_insects", resourceCulture);
            }
        }

        public static string AiCategory_interior_spaces
        {
            get
            {
                return ResourceManager.GetString("AiCategory_interior_spaces", resourceCulture);
            }
        }

        public static string AiCategory_kitchen_accessories
        {
            get
            {
                return ResourceManager.GetString("AiCategory_kitchen_accessories", resourceCulture);
            }
        }

        public static string AiCategory_kitchen_appliances
        {
            get
            {
                return ResourceManager.GetString("AiCategory_kitchen_appliances", resourceCulture);
            }
        }

        public static string AiCategory_kitchen_dining
        {
            get
            {
                return ResourceManager.GetString("AiCategory_kitchen_dining", resourceCulture);
            }
        }

        public static string AiCategory_kitchen_faucets
        {
            get
            {
                return ResourceManager.GetString("AiCategory_kitchen_faucets", resourceCulture);
            }
        }

        public static string AiCategory_kitchen_furniture
        {
            get
            {
                return ResourceManager.GetString("AiCategory_kitchen_furniture", resourceCulture);
            }
        }

        public static string AiCategory_kitchen_sinks
        {
            get
            {
                return ResourceManager.GetString("AiCategory_kitchen_sinks", resourceCulture);
            }
        }

        public static string AiCategory_land_animals
        {
            get
            {
                return ResourceManager.GetString("AiCategory_land_animals", resourceCulture);
            }
        }

        public static string AiCategory_landmarks
        {
            get
            {
                return ResourceManager.GetString("AiCategory_landmarks", resourceCulture);
            }
        }

        public static string AiCategory_landscape_elements
        {
            get
            {
                return ResourceManager.GetString("AiCategory_landscape_elements", resourceCulture);
            }
        }

        public static string AiCategory_lighting
        {
            get
            {
                return ResourceManager.GetString("AiCategory_lighting", resourceCulture);
            }
        }

        public static string AiCategory_lights
        {
            get
            {
                return ResourceManager.GetString("AiCategory_lights", resourceCulture);
            }
        }

        public static string AiCategory_living_room
        {
            get
            {
                return ResourceManager.GetString("AiCategory_living_room", resourceCulture);
            }
        }

        public static string AiCategory_lounge_chairs
        {
            get
            {
                return ResourceManager.GetString("AiCategory_lounge_chairs", resourceCulture);
            }
        }

        public static string AiCategory_magazines
        {
            get
            {
                return ResourceManager.GetString("AiCategory_magazines", resourceCulture);
            }
        }

        public static string AiCategory_mammals
        {
            get
            {
                return ResourceManager.GetString("AiCategory_mammals", resourceCulture);
            }
        }

        public static string AiCategory_mannequins
        {
            get
            {
                return ResourceManager.GetString("AiCategory_mannequins", resourceCulture);
            }
        }

        public static string AiCategory_massage_tables
        {
            get
            {
                return ResourceManager.GetString("AiCategory_massage_tables", resourceCulture);
            }
        }

        public static string AiCategory_medical_equipment
        {
            get
            {
                return ResourceManager.GetString("AiCategory_medical_equipment", resourceCulture);
            }
        }

        public static string AiCategory_mid_century
        {
            get
            {
                return ResourceManager.GetString("AiCategory_mid_century", resourceCulture);
            }
        }

        public static string AiCategory_military_vehicles
        {
            get
            {
                return ResourceManager.GetString("AiCategory_military_vehicles", resourceCulture);
            }
        }

        public static string AiCategory_minivans
        {
            get
            {
                return ResourceManager.GetString("AiCategory_minivans", resourceCulture);
            }
        }

        public static string AiCategory_mirrors
        {
            get
            {
                return ResourceManager.GetString("AiCategory_mirrors", resourceCulture);
            }
        }

        public static string AiCategory_mobile_phones
        {
            get
            {
                return ResourceManager.GetString("AiCategory_mobile_phones", resourceCulture);
            }
        }

        public static string AiCategory_modern
        {
            get
            {
                return ResourceManager.GetString("AiCategory_modern", resourceCulture);
            }
        }

        public static string AiCategory_modern_furniture
        {
            get
            {
                return ResourceManager.GetString("AiCategory_modern_furniture", resourceCulture);
            }
        }

        public static string AiCategory_modern_lights
        {
            get
            {
                return ResourceManager.GetString("AiCategory_modern_lights", resourceCulture);
            }
        }

        public static string AiCategory_moldings_trim
        {
            get
            {
                return ResourceManager.GetString("AiCategory_moldings_trim", resourceCulture);
            }
        }

        public static string AiCategory_motorcycles_and_bikes
        {
            get
            {
                return ResourceManager.GetString("AiCategory_motorcycles_and_bikes", resourceCulture);
            }
        }

        public static string AiCategory_motorcycles_bikes
        {
            get
            {
                return ResourceManager.GetString("AiCategory_motorcycles_bikes", resourceCulture);
            }
        }

        public static string AiCategory_murals
        {
            get
            {
                return ResourceManager.GetString("AiCategory_murals", resourceCulture);
            }
        }

        public static string AiCategory_musical_instruments
        {
            get
            {
                return ResourceManager.GetString("AiCategory_musical_instruments", resourceCulture);
            }
        }

        public static string AiCategory_newspapers
        {
            get
            {
                return ResourceManager.GetString("AiCategory_newspapers", resourceCulture);
            }
        }

        public static string AiCategory_nightstands
        {
            get
            {
                return ResourceManager.GetString("AiCategory_nightstands", resourceCulture);
            }
        }

        public static string AiCategory_office_chairs
        {
            get
            {
                return ResourceManager.GetString("AiCategory_office_chairs", resourceCulture);
            }
        }

        public static string AiCategory_office_desks
        {
            get
            {
                return ResourceManager.GetString("AiCategory_office_desks", resourceCulture);
            }
        }

        public static string AiCategory_office_furniture
        {
            get
            {
                return ResourceManager.GetString("AiCategory_office_furniture", resourceCulture);
            }
        }

        public static string AiCategory_office_furniture_sets
        {
            get
            {
                return ResourceManager.GetString("AiCategory_office_furniture_sets", resourceCulture);
            }
        }

        public static string AiCategory_office_spaces
        {
            get
            {
                return ResourceManager.GetString("AiCategory_office_spaces", resourceCulture);
            }
        }

        public static string AiCategory_other
        {
            get
            {
                return ResourceManager.GetString("AiCategory_other", resourceCulture);
            }
        }

        public static string AiCategory_other_seating_furniture
        {
            get
            {
                return ResourceManager.GetString("AiCategory_other_seating_furniture", resourceCulture);
            }
        }

        public static string AiCategory_other_vehicles
        {
            get
            {
                return ResourceManager.GetString("AiCategory_other_vehicles", resourceCulture);
            }
        }

        public static string AiCategory_outdoor
        {
            get
            {
                return ResourceManager.GetString("AiCategory_outdoor", resourceCulture);
            }
        }

        public static string AiCategory_outdoor_benches
        {
            get
            {
                return ResourceManager.GetString("AiCategory_outdoor_benches", resourceCulture);
            }
        }

        public static string AiCategory_outdoor_furniture
        {
            get
            {
                return ResourceManager.GetString("AiCategory_outdoor_furniture", resourceCulture);
            }
        }

        public static string AiCategory_paintings
        {
            get
            {
                return ResourceManager.GetString("AiCategory_paintings", resourceCulture);
            }
        }

        public static string AiCategory_paving
        {
            get
            {
                return ResourceManager.GetString("AiCategory_paving", resourceCulture);
            }
        }

        public static string AiCategory_people
        {
            get
            {
                return ResourceManager.GetString("AiCategory_people", resourceCulture);
            }
        }

        public static string AiCategory_pillows
        {
            get
            {
                return ResourceManager.GetString("AiCategory_pillows", resourceCulture);
            }
        }

        public static string AiCategory_playground_equipment
        {
            get
            {
                return ResourceManager.GetString("AiCategory_playground_equipment", resourceCulture);
            }
        }

        public static string AiCategory_public_transport
        {
            get
            {
                return ResourceManager.GetString("AiCategory_public_transport", resourceCulture);
            }
        }

        public static string AiCategory_reception_desks
        {
            get
            {
                return ResourceManager.GetString("AiCategory_reception_desks", resourceCulture);
            }
        }

        public static string AiCategory_residential
        {
            get
            {
                return ResourceManager.GetString("AiCategory_residential", resourceCulture);
            }
        }

        public static string AiCategory_residential_building
        {
            get
            {
                return ResourceManager.GetString("AiCategory_residential_building", resourceCulture);
            }
        }

        public static string AiCategory_restaurant_cafe
        {
            get
            {
                return ResourceManager.GetString("AiCategory_restaurant_cafe", resourceCulture);
            }
        }

        public static string AiCategory_restaurant_furniture
        {
            get
            {
                return ResourceManager.GetString("AiCategory_restaurant_furniture", resourceCulture);
            }
        }

        public static string AiCategory_retail
        {
            get
            {
                return ResourceManager.GetString("AiCategory_retail", resourceCulture);
            }
        }

        public static string AiCategory_salon_chairs
        {
            get
            {
                return ResourceManager.GetString("AiCategory_salon_chairs", resourceCulture);
            }
        }

        public static string AiCategory_salon_spa
        {
            get
            {
                return ResourceManager.GetString("AiCategory_salon_spa", resourceCulture);
            }
        }

        public static string AiCategory_salon_wash_basins
        {
            get
            {
                return ResourceManager.GetString("AiCategory_salon_wash_basins", resourceCulture);
            }
        }

        public static string AiCategory_sanitaryware
        {
            get
            {
                return ResourceManager.GetString("AiCategory_sanitaryware", resourceCulture);
            }
        }

        public static string AiCategory_sanitaryware_fixtures
        {
            get
            {
                return ResourceManager.GetString("AiCategory_sanitaryware_fixtures", resourceCulture);
            }
        }

        public static string AiCategory_scandinavian
        {
            get
            {
                return ResourceManager.GetString("AiCategory_scandinavian", resourceCulture);
            }
        }

        public static string AiCategory_scandinavian_furniture
        {
            get
            {
                return ResourceManager.GetString("AiCategory_scandinavian_furniture", resourceCulture);
            }
        }

        public static string AiCategory_sculptures
        {
            get
            {
                return ResourceManager.GetString("AiCategory_sculptures", resourceCulture);
            }
        }

        public static string AiCategory_sculptures_figurines
        {
            get
            {
                return ResourceManager.GetString("AiCategory_sculptures_figurines", resourceCulture);
            }
        }

        public static string AiCategory_sea_animals
        {
            get
            {
                return ResourceManager.GetString("AiCategory_sea_animals", resourceCulture);
            }
        }

        public static string AiCategory_seating
        {
            get
            {
                return ResourceManager.GetString("AiCategory_seating", resourceCulture);
            }
        }

        public static string AiCategory_service_carts
        {
            get
            {
                return ResourceManager.GetString("AiCategory_service_carts", resourceCulture);
            }
        }

        public static string AiCategory_shampoo_units
        {
            get
            {
                return ResourceManager.GetString("AiCategory_shampoo_units", resourceCulture);
            }
        }

        public static string AiCategory_shelving_units
        {
            get
            {
                return ResourceManager.GetString("AiCategory_shelving_units", resourceCulture);
            }
        }

        public static string AiCategory_shower_enclosures
        {
            get
            {
                return ResourceManager.GetString("AiCategory_shower_enclosures", resourceCulture);
            }
        }

        public static string AiCategory_showers
        {
            get
            {
                return ResourceManager.GetString("AiCategory_showers", resourceCulture);
            }
        }

        public static string AiCategory_shrubs_and_bushes
        {
            get
            {
                return ResourceManager.GetString("AiCategory_shrubs_and_bushes", resourceCulture);
            }
        }

        public static string AiCategory_sinks_faucets
        {
            get
            {
                return ResourceManager.GetString("AiCategory_sinks_faucets", resourceCulture);
            }
        }

        public static string AiCategory_sofas
        {
            get
            {
                return ResourceManager.GetString("AiCategory_sofas", resourceCulture);
            }
        }

        public static string AiCategory_sport_fitness
        {
            get
            {
                return ResourceManager.GetString("AiCategory_sport_fitness", resourceCulture);
            }
        }

        public static string AiCategory_sports_gear
        {
            get
            {
                return ResourceManager.GetString("AiCategory_sports_gear", resourceCulture);
            }
        }

        public static string AiCategory_spotlights
        {
            get
            {
                return ResourceManager.GetString("AiCategory_spotlights", resourceCulture);
            }
        }

        public static string AiCategory_staircases_and_railings
        {
            get
            {
                return ResourceManager.GetString("AiCategory_staircases_and_railings", resourceCulture);
            }
        }

        public static string AiCategory_stairs_railings
        {
            get
            {
                return ResourceManager.GetString("AiCategory_stairs_railings", resourceCulture);
            }
        }

        public static string AiCategory_stones
        {
            get
            {
                return ResourceManager.GetString("AiCategory_stones", resourceCulture);
            }
        }
    }
}
