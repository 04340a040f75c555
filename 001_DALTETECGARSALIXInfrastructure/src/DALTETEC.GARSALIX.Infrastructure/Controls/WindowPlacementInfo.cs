/*
 * A serializable snapshot of a native window placement plus a pinned flag, stored as JSON in the
 * registry with one value per window type. The constructor flattens the native structure into
 * integer properties, ToWindowPlacement builds the structure again, and ToString produces the JSON
 * that Save writes. Load and Save catch and log every exception as a warning, so a failure gives
 * null from Load, or nothing written by Save, instead of an exception.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.Serialization;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinDef;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinUser;
using DALTETEC.GARSALIX.Infrastructure.Windows.Registry;
using System;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    [DataContract]
    public class WindowPlacementInfo
    {
        /// <summary>
        /// Registry key shared by Load and Save; inside it, each window type's entry is a value
        /// named by its Guid.
        /// </summary>
        const string RegistryCacheKeyName = @"Window\Placements";

        public WindowPlacementInfo()
        {
        }

        /// <summary>
        /// Copies the minimized and maximized positions and the normal rectangle into flat fields,
        /// using the RECT's Width and Height rather than its right and bottom edges.
        /// </summary>
        public WindowPlacementInfo(WINDOWPLACEMENT windowPlacement, bool pinned)
        {
            ShowCmd = windowPlacement.showCmd;
            MinLeft = windowPlacement.ptMinPosition.x;
            MinTop = windowPlacement.ptMinPosition.y;
            MaxLeft = windowPlacement.ptMaxPosition.x;
            MaxTop = windowPlacement.ptMaxPosition.y;
            Left = windowPlacement.rcNormalPosition.Left;
            Top = windowPlacement.rcNormalPosition.Top;
            Width = windowPlacement.rcNormalPosition.Width;
            Height = windowPlacement.rcNormalPosition.Height;
            Pinned = pinned;
        }

        [DataMember]
        public int ShowCmd
        {
            get;
            set;
        }

        [DataMember]
        public int MinLeft
        {
            get;
            set;
        }

        [DataMember]
        public int MinTop
        {
            get;
            set;
        }

        [DataMember]
        public int MaxLeft
        {
            get;
            set;
        }

        [DataMember]
        public int MaxTop
        {
            get;
            set;
        }

        [DataMember]
        public int Left
        {
            get;
            set;
        }

        [DataMember]
        public int Top
        {
            get;
            set;
        }

        [DataMember]
        public int Width
        {
            get;
            set;
        }

        [DataMember]
        public int Height
        {
            get;
            set;
        }

        [DataMember]
        public bool Pinned
        {
            get;
            set;
        }

        public override string ToString()
        {
            return JsonSerializationHelper.Serialize(this);
        }

        /// <summary>
        /// length is set to the marshalled size of the structure, and flags are cleared. A stored
        /// ShowCmd of 2 is restored as 1, and any other value passes through unchanged.
        /// </summary>
        public WINDOWPLACEMENT ToWindowPlacement()
        {
            return new WINDOWPLACEMENT()
            {
                length = Marshal.SizeOf(typeof (WINDOWPLACEMENT)),
                flags = 0,
                showCmd = ShowCmd == 2 ? 1 : ShowCmd,
                ptMinPosition = new POINT()
                {
                    x = MinLeft,
                    y = MinTop
                },
                ptMaxPosition = new POINT()
                {
                    x = MaxLeft,
                    y = MaxTop
                },
                rcNormalPosition = new RECT()
                {
                    Left = Left,
                    Top = Top,
                    Width = Width,
                    Height = Height
                }
            };
        }

        public static WindowPlacementInfo Load(Guid typeId)
        {
            WindowPlacementInfo windowPlacementInfo = null;

            try
            {
                // The upper-cased Guid gives Load and Save the same value name. A missing value
                // comes back as the empty default, so Load returns null.
                var windowPlacementInfoString = RegistryHelper.GetStringValue(RegistryCacheKeyName, typeId.ToString().ToUpper(), string.Empty);
                if (!string.IsNullOrWhiteSpace(windowPlacementInfoString))
                {
                    // If the stored text cannot be deserialized, the exception is logged below and
                    // null is returned.
                    windowPlacementInfo = JsonSerializationHelper.DeSerialize<WindowPlacementInfo>(windowPlacementInfoString);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Warn, Priority.Medium);
            }

            return windowPlacementInfo;
        }

        public static void Save(Guid typeId, WindowPlacementInfo windowPlacementInfo)
        {
            try
            {
                // Serializes through ToString. A null windowPlacementInfo throws inside the try,
                // and that exception is caught and logged like any other.
                RegistryHelper.SetStringValue(RegistryCacheKeyName, typeId.ToString().ToUpper(), windowPlacementInfo.ToString());
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Warn, Priority.Medium);
            }
        }
    }
}
