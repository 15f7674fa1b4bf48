/*
 * Defines the shared shape of a reader configuration variable and a catalogue of ready-made reader
 * configurations. IConfigVariable keeps a variable's identity, group, type, numeric range, name,
 * current and previous value and an option table in protected fields that derived classes fill.
 * Callers read all of these through getters and can change only Name and Value. ConfigIdCodeFormat
 * is an immutable record of an id, a name, English and French descriptions, an example string and
 * a group number. PredefinedConfigs exposes fixed instances of it, sorted into groups by that
 * number.
 */
namespace GarlaFen
{
    using System.Collections.Generic;

    /// <summary>
    /// The class has no constructor of its own, so every field keeps its default value, null or
    /// zero, until a derived class assigns it.
    /// </summary>
    public abstract class IConfigVariable
    {
        protected int _id;
        protected string _group;
        /// <summary>
        /// _type is what IsEnumerate tests: only the Enumerate member of ConfigVariableType makes
        /// it true.
        /// </summary>
        protected ConfigVariableType _type;
        /// <summary>
        /// _min and _max are long, so ranges wider than int fit. They are only exposed here, and
        /// the Value setter does not consult them.
        /// </summary>
        protected long _min;
        protected long _max;
        protected string _name;
        /// <summary>
        /// Values are held as strings whatever the variable's type, so numeric or enumerated values
        /// are carried as text.
        /// </summary>
        protected string _value;
        /// <summary>
        /// OldValue has only a getter, so only a derived class can record the previous value.
        /// Assigning Value leaves it untouched.
        /// </summary>
        protected string _oldvalue;
        /// <summary>
        /// The Options getter hands back this same dictionary object, so any change a caller makes
        /// to it reaches the variable.
        /// </summary>
        protected Dictionary<int, string> _options;

        public bool IsEnumerate
        {
            get
            {
                return _type == ConfigVariableType.Enumerate;
            }
        }

        public int ID
        {
            get
            {
                return _id;
            }
        }

        public string Group
        {
            get
            {
                return _group;
            }
        }

        public ConfigVariableType Type
        {
            get
            {
                return _type;
            }
        }

        public long Min
        {
            get
            {
                return _min;
            }
        }

        public long Max
        {
            get
            {
                return _max;
            }
        }

        /// <summary>
        /// Name and Value are the only members with setters. Outside code can rename a variable or
        /// change its value, but not its range, type or options.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string OldValue
        {
            get
            {
                return _oldvalue;
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public Dictionary<int, string> Options
        {
            get
            {
                return _options;
            }
        }
    }

    /// <summary>
    /// Every field is readonly and is set once by the constructor, so an instance never changes
    /// after creation.
    /// </summary>
    public class ConfigIdCodeFormat
    {
        /// <summary>
        /// id is not a unique key: the entries in PredefinedConfigs share the values 0 or 1 and
        /// differ by name.
        /// </summary>
        public readonly int id;
        public readonly string name;
        public readonly string description_en;
        public readonly string description_fr;
        /// <summary>
        /// example holds a sample string for the entry. Several entries pass an empty one.
        /// </summary>
        public readonly string example;
        /// <summary>
        /// group sorts the entries as the section comments in PredefinedConfigs do: 0 for the
        /// factory-defaults entries, 1 for ID code formats, 2 for the other configurations and 3
        /// for country or region settings.
        /// </summary>
        public readonly int group;

        /// <summary>
        /// The two descriptions arrive as desc1 and desc2 and are stored as description_en and
        /// description_fr in that order, so callers must pass the English text first.
        /// </summary>
        public ConfigIdCodeFormat(int id, string name, string desc1, string desc2, string example, int group)
        {
            this.id = id;
            this.name = name;
            this.description_en = desc1;
            this.description_fr = desc2;
            this.example = example;
            this.group = group;
        }
    }

    /// <summary>
    /// Each member is static readonly, so it is created once with the class and shared by every
    /// caller.
    /// </summary>
    public static class PredefinedConfigs
    {
        /// <summary>
        /// The five factory-defaults entries share id 0, group 0, both descriptions and an empty
        /// example. Only the bracketed part of the name tells them apart.
        /// </summary>
        public static readonly ConfigIdCodeFormat FactoryDefaults =
            new ConfigIdCodeFormat(
                        0,
                        "Factory Defaults",
                        "Set reader to Factory defaults",
                        "Applique les paramètres usine",
                        "",
                        0
        );
        public static readonly ConfigIdCodeFormat FactoryDefaults_6000 =
            new ConfigIdCodeFormat(
                        0,
                        "Factory Defaults(6000)",
                        "Set reader to Factory defaults",
                        "Applique les paramètres usine",
                        "",
                        0
        );
        public static readonly ConfigIdCodeFormat FactoryDefaults_8030 =
            new ConfigIdCodeFormat(
                        0,
                        "Factory Defaults(8030/50)",
                        "Set reader to Factory defaults",
                        "Applique les paramètres usine",
                        "",
                        0
        );
        public static readonly ConfigIdCodeFormat FactoryDefaults_9030 =
            new ConfigIdCodeFormat(
                        0,
                        "Factory Defaults(9030/50)",
                        "Set reader to Factory defaults",
                        "Applique les paramètres usine",
                        "",
                        0
        );
        public static readonly ConfigIdCodeFormat FactoryDefaults_9060 =
            new ConfigIdCodeFormat(
                        0,
                        "Factory Defaults(9060)",
                        "Set reader to Factory defaults",
                        "Applique les paramètres usine",
                        "",
                        0
        );

        // ID Code Format predefined configurations
        public static readonly ConfigIdCodeFormat _15digit =
            new ConfigIdCodeFormat(
                        0,
                        "15 digits",
                        "Set ID code format to 15 digits",
                        "Définit le format de transmission du numéro à 15 digits",
                        "999000012345678",
                        1
        );
        /// <summary>
        /// Differs from _15digit only in its name, its descriptions and an example that puts a
        /// space after the first three characters.
        /// </summary>
        public static readonly ConfigIdCodeFormat _16digit =
            new ConfigIdCodeFormat(
                        0,
                        "16 digits",
                        "Set ID code format to 16 digits",
                        "Définit le format de transmission du numéro à 16 digits",
                        "999 000012345678",
                        1
        );
        /// <summary>
        /// All ID code format entries use id 0 and group 1. Their example strings differ per
        /// layout.
        /// </summary>
        public static readonly ConfigIdCodeFormat _27digit =
            new ConfigIdCodeFormat(
                        0,
                        "27 digits",
                        "Set ID code format to 27 digits",
                        "Définit le format de transmission du numéro à 27 digits",
                        "A 00000 0 0982 000079862582",
                        1
        );
        public static readonly ConfigIdCodeFormat _hex =
            new ConfigIdCodeFormat(
                        0,
                        "hex format",
                        "Set ID code format to hex",
                        "Définit le format de transmission du numéro à hex",
                        "8000F9C0075BCD15",
                        1
        );
        /// <summary>
        /// The two standard-based entries differ in whether a timestamp is included, as their
        /// descriptions state.
        /// </summary>
        public static readonly ConfigIdCodeFormat _iso_time =
            new ConfigIdCodeFormat(
                        0,
                        "ISO 24631-6 with timestamp",
                        "Set ID code format according to ISO 24631-6 standard (with timestamp)",
                        "Définit le format de transmission du numéro animal selon la norme ISO 24631-6 (avec horodatage)",
                        "(STX)11040009990000123456781208311840",
                        1
        );
        public static readonly ConfigIdCodeFormat _iso_notime =
            new ConfigIdCodeFormat(
                        0,
                        "ISO 24631-6",
                        "Set ID code format according to ISO 24631-6 standard (without timestamp)",
                        "Définit le format de transmission du numéro animal selon la norme ISO 24631-6 (sans horodatage)",
                        "(STX)1104000999000012345678",
                        1
        );
        public static readonly ConfigIdCodeFormat _rs3x0_default =
            new ConfigIdCodeFormat(
                        0,
                        "RS3x0 default ID code format",
                        "Set ID code format to default ID code format of RS320/RS340 readers",
                        "Définit le format de transmission du numéro animal comme le lecteur RS320/RS340",
                        "LA FRA 000012345678",
                        1
        );

        // other predefined configurations
        public static readonly ConfigIdCodeFormat _computer =
            new ConfigIdCodeFormat(
                        1,
                        "Computer",
                        "Configure the reader to connect to a computer in Slave mode",
                        "Configure le lecteur pour se connecter à un ordinateur en mode esclave",
                        "",
                        2
        );
        /// <summary>
        /// Entries in group 2 use id 1, unlike the id 0 used in the other groups.
        /// </summary>
        public static readonly ConfigIdCodeFormat _tru_test15 =
            new ConfigIdCodeFormat(
                        1,
                        "Tru-Test XR3000BT 15-digits",
                        "Adjust Bluetooth settings to connect to XR3000BT scale head. " +
                            "Once this configuration is applied, perform a search on the reader to pair with the scale head. " +
                            "Please note that ID code format is affected by this configuration.",
                        "Ajuste les paramètres Bluetooth pour se connecter à un balance Tru-Test XR3000BT. " +
                            "Appliquez la configuration puis rechercher les périphériques Bluetooth sur le lecteur pour appairer la balance. " +
                            "Attention, le format du numéro animal est modifié avec cette configuration.",
                        "999000012345678",
                        2
        );
        /// <summary>
        /// Same descriptions as _tru_test15. Only the name and the example, which has a space after
        /// three characters, differ.
        /// </summary>
        public static readonly ConfigIdCodeFormat _tru_test16 =
            new ConfigIdCodeFormat(
                        1,
                        "Tru-Test XR3000BT - 16 digits",
                        "Adjust Bluetooth settings to connect to XR3000BT scale head. " +
                            "Once this configuration is applied, perform a search on the reader to pair with the scale head. " +
                            "Please note that ID code format is affected by this configuration.",
                        "Ajuste les paramètres Bluetooth pour se connecter à un balance Tru-Test XR3000BT. " +
                            "Appliquez la configuration puis rechercher les périphériques Bluetooth sur le lecteur pour appairer la balance. " +
                            "Attention, le format du numéro animal est modifié avec cette configuration.",
                        "999 000012345678",
                        2
        );
        /// <summary>
        /// Its example is empty, and like the two entries above, its descriptions warn that the ID
        /// code format changes as well.
        /// </summary>
        public static readonly ConfigIdCodeFormat _zebra_printer =
            new ConfigIdCodeFormat(
                        1,
                        "Zebra Printer",
                        "This configuration prepare the reader to connect to a Zebra printer. " +
                            "Load this configuration and then perform a Bluetooth search on the reader to pair with the printer. " +
                            "Please note that ID code format is affected by this configuration.",
                        "Cette configuration prépare le lecteur pour une connexion à une imprimante Zebra. " +
                            "Appliquez la configuration puis rechercher les périphériques Bluetooth sur le lecteur pour appairer l'imprimante. " +
                            "Attention, le format du numéro animal est modifié avec cette configuration.",
                        "",
                        2
        );

        // things specific to a country/department/region
        public static readonly ConfigIdCodeFormat _country_uruguay =
            new ConfigIdCodeFormat(
                        0,
                        "Uruguay",
                        "Set ID code format used in Uruguay",
                        "Set ID code format used in Uruguay",
                        "#858000012345678",
                        3
        );
        /// <summary>
        /// Group 3 entries use id 0, and both description slots carry the same English text.
        /// </summary>
        public static readonly ConfigIdCodeFormat _country_us =
            new ConfigIdCodeFormat(
                        0,
                        "US Standard Configuration",
                        "Set the equivalent settings used with RS320/RS340HD readers",
                        "Set the equivalent settings used with RS320/RS340HD readers",
                        "999000012345678",
                        3
        );

    }
}
