/*
 * holds one typed property value under a key, where the datatype fixes how any incoming value is
 * normalised: Boolean becomes bool, Number becomes float and anything else becomes string. The
 * constructor and SetValue both go through Parse, and the setter is private, so Value always has
 * the CLR type that GetType reports for the datatype. The static helpers map datatypes to and from
 * their xml names.
 */
using System;

namespace GalsaNia.Game.Core.Assets
{
    public class AssetPropertyItem
    {
        public AssetPropertyDatatype Datatype { get; private set; }
        public string Key { get; private set; }
        public object Value { get; private set; }

        public AssetPropertyItem(AssetPropertyDatatype datatype, string key, object value)
        {
            Datatype = datatype;
            Key = key;
            this.SetValue(value);
        }

        public void SetValue(object value)
        {
            this.Value = Parse(this.Datatype, value);
        }

        /// <summary>
        /// the already parsed value is passed through the constructor and so through Parse again,
        /// which keeps its type unchanged.
        /// </summary>
        public AssetPropertyItem Copy( )
        {
            return new AssetPropertyItem(this.Datatype, this.Key, this.Value);
        }


        /// <summary>
        /// any name other than exactly "Boolean" or "Number", including null or another casing,
        /// falls back to String.
        /// </summary>
        public static AssetPropertyDatatype StringToDatatype(string datatype)
        {
            switch(datatype)
            {
                case "Boolean":
                    return AssetPropertyDatatype.Boolean;
                case "Number":
                    return AssetPropertyDatatype.Number;
                default:
                    return AssetPropertyDatatype.String;

            }
        }

        internal static string DatatypeToString(AssetPropertyDatatype datatype)
        {
            switch (datatype)
            {
                case AssetPropertyDatatype.Boolean:
                    return "Boolean";
                case AssetPropertyDatatype.Number:
                    return "Number";
                default:
                    return "String";
            }
        }

        /// <summary>
        /// bool.Parse and float.Parse throw on text they cannot read; float.Parse here follows the
        /// current culture's number format.
        /// </summary>
        public static object Parse(AssetPropertyDatatype datatype, string value)
        {
            switch (datatype)
            {
                case AssetPropertyDatatype.Boolean:
                    return bool.Parse(value);
                case AssetPropertyDatatype.Number:
                    return float.Parse(value);
                default:
                    return value;
            }
        }

        /// <summary>
        /// strings go to the text overload, so "3" with Number gives 3f. Otherwise Boolean needs a
        /// boxed bool or the cast throws. Number accepts float, double (narrowed), int or long, for
        /// example int 7 gives 7f, and throws for any other type. String uses ToString, so a null
        /// value throws there.
        /// </summary>
        public static object Parse(AssetPropertyDatatype datatype, object value)
        {
            if (value is string)
            {
                return Parse(datatype, value as string);
            }
            switch (datatype)
            {
                case AssetPropertyDatatype.Boolean:
                    return (bool)value;
                case AssetPropertyDatatype.Number:
                    if (value is float)
                        return (float)value;
                    if (value is double)
                        return (float)(double)value;
                    if (value is long || value is int)
                        return Convert.ToSingle(value);
                    throw new Exception("invalid number!");
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// gives the CLR type that Parse produces for each datatype.
        /// </summary>
        public static Type GetType(AssetPropertyDatatype datatype)
        {
            switch (datatype)
            {
                case AssetPropertyDatatype.Boolean:
                    return typeof(bool);
                case AssetPropertyDatatype.Number:
                    return typeof(float);
                default:
                    return typeof(string);
            }
        }

    }
}
