/*
 * Models measurements as groups of cells and tracks a current group and cell selection. Each cell
 * carries a value, unit, method, probe type, velocity, timestamp, and the names of a packet and an
 * attachment. Group and Cell are clamped views over private indices: out-of-range reads fall back
 * to 0 or -1. Setting Group also resets the cell selection when it is past the end of the new
 * group. Serialize flattens every cell into a semicolon-separated row under a header; Deserialize
 * rebuilds the groups from those rows. Material stores a named velocity value as JSON.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using A1207AndroidApp.Utils;

namespace A1207AndroidApp.Measures
{
    [DataContract()]
    public class MeasureCell
    {
        [DataMember()]
        public double Value;
        [DataMember()]
        public string Unit = "mm";
        [DataMember()]
        public CalculateMethod Method;
        [DataMember()]
        public PepType PepType;
        [DataMember()]
        public string Attachment;
        [DataMember()]
        public string Packet;
        [DataMember()]
        public double Velocity;
        [DataMember()]
        public string DateTime;

        /// <summary>
        /// Passes this cell's packet name to FileHelper.RemoveAscanFiles; the cell's own fields are
        /// left as they are.
        /// </summary>
        public void Clear()
        {
            FileHelper.RemoveAscanFiles(Packet);
        }
    }

    [DataContract()]
    public class MeasureGroup
    {
        [DataMember()]
        public IList<MeasureCell> Cells = new List<MeasureCell>();

        /// <summary>
        /// Clears the files of every cell, but the Cells list keeps its entries.
        /// </summary>
        public void Clear()
        {
            foreach (var cell in Cells)
            {
                cell.Clear();
            }
        }
    }

    [DataContract()]
    public class MeasureData 
    {
        [DataMember()]
        public IList<MeasureGroup> Items = new List<MeasureGroup>();

        /// <summary>
        /// Raw selection indices, -1 when nothing is selected. They are read only through Cell and
        /// Group, which validate them against the current Items.
        /// </summary>
        private int _cell = -1;

        private int _group = -1;

        /// <summary>
        /// With 3 groups, a stored 5 reads as 0; with no groups, any stored index reads as -1.
        /// </summary>
        public int Group
        {
            get
            {
                if (_group >=0 && _group < Items.Count)
                {
                    return _group;
                }

                if (Items.Count > 0)
                {
                    return 0;
                }

                return -1;
            }

            set
            {
                // Indices past the end snap to the first group, or to -1 when there are none.
                // Negative values are stored as given, and the getter then falls back to 0 or -1.
                if (value >= Items.Count)
                {
                    value = Items.Count > 0 ? 0 : -1;
                }

                if (value >= 0)
                {
                    // The current cell is checked against the new group's size before _group
                    // changes, so a selection that would run past the end is reset first.
                    if (Cell >= Items[value].Cells.Count)
                    {
                        Cell = Items[value].Cells.Count > 0 ? 0 : -1;
                    }
                }

                _group = value;
            }
        }

        public int Cell
        {
            get 
            {
                // Every cell read goes through the clamped Group, so an invalid stored group never
                // indexes Items.
                var groupIndex = Group;

                if (_cell >= 0 && groupIndex >=0 && _cell < Items[groupIndex].Cells.Count )
                {
                    return _cell;
                }

                if (groupIndex >= 0 && Items[groupIndex].Cells.Count > 0)
                {
                    return 0;
                }

                return -1;
            }

            set 
            {
                // With no valid group, the value is stored unchecked; the getter returns -1 until
                // a group exists.
                var groupIndex = Group;

                if (groupIndex >= 0)
                {
                    if (value >= Items[groupIndex].Cells.Count)
                    {
                        value = Items[groupIndex].Cells.Count > 0 ? 0 : -1;
                    }
                }

                _cell = value;
            }
        }

        /// <summary>
        /// Produces one header and then one row per cell across all groups, with 1-based group and
        /// cell numbers. Example: the second cell of the first group starts with "1;2;". Numbers
        /// use current-culture formatting.
        /// </summary>
        public static string[] Serialize (MeasureData data)
        {
            var result =  new List<string> ();
            result.Add("Groups;Cells;Value;Velocity;Units;Datetime;Method;Probe;Packet;Ascan");

            for (var indexG = 0; indexG < data.Items.Count; indexG++)
            {
                var group = data.Items[indexG];
                for (var indexC = 0; indexC < group.Cells.Count; indexC++)
                {
                    var cell = group.Cells[indexC];
                    var text = "";

                    text += (indexG+1).ToString();
                    text += ";";

                    text += (indexC+1).ToString();
                    text += ";";

                    text += cell.Value.ToString();
                    text += ";";

                    text += cell.Velocity.ToString();
                    text += ";";

                    text += cell.Unit;
                    text += ";";

                    text += cell.DateTime;
                    text += ";";

                    text += ((int)cell.Method).ToString();
                    text += ";";

                    text += ((int)cell.PepType).ToString();
                    text += ";";

                    text += cell.Packet;
                    text += ";";

                    // The attachment is the last field, with no trailing separator, giving ten
                    // fields in the same order as the header.
                    text += cell.Attachment;

                    result.Add(text);
                }
            }

            return result.ToArray();
        }

        public static MeasureData Deserialize (string[] lines)
        {
            var data = new MeasureData();
            // Starts at index 1 to skip the header row. Lines with fewer than ten tokens are
            // skipped.
            for (var i = 1; i < lines.Length; i++)
            {
                var line = lines[i];
                var token = line.Split(';');

                if (token.Length >= 10)
                {
                    // A group number of 0 or less gives a negative index, and the later Items
                    // lookup throws.
                    var iGroup = int.Parse(token[0]) - 1;
                    var iCell = int.Parse(token[1]) - 1;

                    var cellValue = double.Parse(token[2]);
                    var cellVelocity = double.Parse(token[3]);
                    // Token 4, the unit, is not read, so each rebuilt cell keeps the field
                    // default.
                    var cellDateTime = token[5];
                    var cellMethod = int.Parse(token[6]);
                    var cellPepType = int.Parse(token[7]);
                    var cellPacket = token[8];
                    var cellAttachment = token[9];

                    // Adds empty groups until the row's group index exists, so a row for group 3
                    // that comes first also creates groups 1 and 2.
                    while (iGroup >= data.Items.Count)
                    {
                        data.Items.Add (new MeasureGroup());
                    }

                    var group = data.Items[iGroup];
                    // Cells are appended in the order their rows appear, and the parsed cell
                    // number does not choose the position.
                    group.Cells.Add(new MeasureCell()
                    {
                        Value = cellValue,
                        Method = (CalculateMethod)cellMethod,
                        PepType = (PepType)cellPepType,
                        Packet = cellPacket,
                        Attachment = cellAttachment,
                        Velocity = cellVelocity,
                        DateTime = cellDateTime,
                    });
                }
            }

            return data;
       }
    }

    [DataContract()]
    public class Material
    {
        [DataMember()]
        public string Id;
        [DataMember()]
        public string Title;
        [DataMember()]
        public double Value;

        /// <summary>
        /// A single shared instance whose value equals Consts.DEFAULT_SPEED. Changing its fields
        /// changes the default for every caller.
        /// </summary>
        public static Material DefaultMaterial = new Material()
        {
            Id = "1",
            Title = "Steel",
            Value = 5920.000000
        };

        /// <summary>
        /// Returns the JSON text from Serialize, with camel-cased names.
        /// </summary>
        public override string ToString()
        {
            return Serialize(this);
        }

        public static string Serialize(Material data)
        {
            return JsonSerializer.Serialize(data);
        }

        public static Material Deserialize(string data)
        {
            return JsonSerializer.Deserialize<Material>(data);
        }
    }
}
