/*
 * Builds a C-like text listing of the marshalled layout of a fixed set of types and writes it to
 * the Unity log. Each field row shows offset, size and end, and byte pad rows mark the gaps.
 * Offsets come from Marshal.OffsetOf and sizes from sizeOf. Fields are walked in GetFields order,
 * padding is worked out between each consecutive pair, and trailing padding is measured against
 * the whole type size.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

// NOTE: I put this code here mostly as a place to start working with this if we ever need further in-depth analysis
public static class InspectPaddingMain
{
    /// <summary>
    /// One output row: the field text, the field it describes, and the gap in bytes after that
    /// field before the next one.
    /// </summary>
    private class Line
    {
        public string text;
        public FieldInfo field;
        public int padding;
    }
 
    public static void inspectPaddingMain(String[] args)
    {
        var structsToInspect = new Type[]
        {
            typeof (Prop), 
            typeof (PlatformExtraData),
            typeof(Node),
            typeof(ConnectionPoint)
        };
 
        StringBuilder sb = new StringBuilder();
        // Instance fields of any visibility are listed; static fields are left out because they
        // take no space in an instance.
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
 
        foreach (var type in structsToInspect)
        {
            // The header's trailing comment gives the type's total marshalled size.
            sb.AppendLine("struct " + type.Name + " // " + sizeOf(type));
            sb.AppendLine("{");
            var fields = type.GetFields(flags);
            var lines = new System.Collections.Generic.List<Line>();
 
            for (var i = 0; i < fields.Length; i++)
            {
                var field = fields[i];
                var text = "  " + field.FieldType.Name +  ' ' + field.Name + ';';
                var line = new Line { text = text, field = field };
 
                if (i > 0)
                {
                    // The previous field's padding is this field's offset minus where the previous
                    // field ends. Example: a 1-byte field at offset 0 followed by a field at
                    // offset 4 gives 4 - (0 + 1) = 3 bytes of padding.
                    int offset = (int)Marshal.OffsetOf(type, fields[i].Name),
                        last = (int)Marshal.OffsetOf(type, fields[i - 1].Name) + sizeOf(fields[i - 1].FieldType);
                    lines[i - 1].padding = offset - last;
                    SUtil.ReleaseAssert(lines[i - 1].padding >= 0, ""); // this should always be true, just testing my assumptions
                }
 
                lines.Add(line);
            }
 
            // A type with no fields makes Max throw, so each inspected type needs at least one
            // field.
            int max = lines.Max(l => l.text.Length);
            for (var i = 0; i < fields.Length; i++)
            {
                // Padding every text to the widest length plus one space makes the offset comments
                // start in one column.
                lines[i].text += new string(' ', max + 1 - lines[i].text.Length); // pad all lines the same
            }
 
            for (var i = 0; i < lines.Count; i++)
            {
                var offset = (int)Marshal.OffsetOf(type, lines[i].field.Name);
                var size = sizeOf(lines[i].field.FieldType);
                var end = offset + size;
                // Each value is right-aligned to three characters, e.g. "//   4 +   4 =   8".
                sb.AppendLine(lines[i].text + $"// {offset, 3} + {size, 3} = {end, 3}");
                if (lines[i].padding > 0) sb.AppendLine("  byte pad[" + lines[i].padding + "];");
            }
 
            // and print information about any trailing padding in the type
            var endPadding = sizeOf(type) - ((int)Marshal.OffsetOf(type, fields[fields.Length - 1].Name) + sizeOf(fields[fields.Length - 1].FieldType));
            // Trailing padding is the type size minus the end of the last field in GetFields
            // order.
            if (endPadding > 0) sb.AppendLine("  byte pad[" + endPadding + "];");
 
            sb.AppendLine("}\n\n");
        }
 
        Debug.Log(sb.ToString());
    }
 
    private static int sizeOf(Type type)
    {
        // Marshal.SizeOf() returns the wrong value for enums
        if (type.IsEnum) return sizeOf(Enum.GetUnderlyingType(type));
        return Marshal.SizeOf(type);
    }
}
