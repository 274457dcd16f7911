/*
 * Holds a B-scan measurement series in data-contract form: a description of unit and value range,
 * plus one item per position. Serialize turns it into semicolon-separated text lines: a header,
 * the description row, a second header, then one row per item with a 1-based position and the
 * thickness. DeserializeMinMax reads back only the description, from the second line.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using A1207AndroidApp.Communication;
using A1207AndroidApp.Utils;

namespace A1207AndroidApp.Measures
{
    [DataContract()]
    public class MeasureBscanItem
    {
        [DataMember()]
        public double Thickness;
        [DataMember()]
        public int Gain;
        [DataMember()]
        public int Method;
        [DataMember()]
        public ContactType Contact;
        [DataMember()]
        public double Velocity;
        [DataMember()]
        public PepType PepType;
    }

    [DataContract()]
    public class MeasureBscanDescription
    {
        [DataMember()]
        public MeasureUnit Unit;
        [DataMember()]
        public double MinValue;
        [DataMember()]
        public double MaxValue;
    }

    [DataContract()]
    public class MeasureBscan
    {
        [DataMember()]
        public MeasureBscanDescription Description;

        [DataMember()]
        public IList<MeasureBscanItem> Items = new List<MeasureBscanItem>();

        public static string[] Serialize (MeasureBscan data)
        {
            var result = new List<string> ();
            result.Add("Unit;MinValue;MaxValue");
            // A missing description still gets a row, left empty, so the item header stays at
            // index 2. The empty row splits into one token, so DeserializeMinMax returns null for
            // it.
            if (data.Description == null)
            {
                result.Add("");
            } else
            {
                // Unit is written as its integer value. MinValue and MaxValue use current-culture
                // formatting, which double.Parse in DeserializeMinMax also uses.
                result.Add($"{(int)data.Description.Unit};{data.Description.MinValue};{data.Description.MaxValue}");
            }

            result.Add("Position;Value");

            for (var i = 0; i < data.Items.Count; i++)
            {
                var item = data.Items[i];
                var text = "";

                // Only the 1-based position and the thickness are written, so gain, method,
                // contact, velocity and probe type are not part of the text form.
                text += (i+1).ToString();
                text += ";";
                text += item.Thickness.ToString();

                result.Add(text);
            }

            return result.ToArray();
        }

        public static MeasureBscanDescription DeserializeMinMax (string[] lines)
        {
            MeasureBscanDescription result = null;
            // Null input, or fewer than two lines, yields null.
            if (lines == null || lines.Length < 2)
                return result;

            var line = lines[1];
            var token = line.Split(';');
            // A row with fewer than three tokens leaves the result null, and extra tokens are
            // ignored. A malformed number makes int.Parse or double.Parse throw.
            if (token.Length >= 3)
            {
                var unit = (MeasureUnit)int.Parse(token[0]);
                var min = double.Parse(token[1]);
                var max = double.Parse(token[2]);

                result = new MeasureBscanDescription ()
                {
                    Unit = unit,
                    MinValue = min,
                    MaxValue = max,
                };
            }

            return result;
        }
    }
}
