#pragma warning disable 1591

using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ValraTo;

namespace WELSATRO64BitBookMark
{
    /// <summary>
    /// Interface for the public methods to this class.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPDNBookMarkBar
    {
        /// <summary>
        /// Processes the context menu info.
        /// </summary>
        /// <param name="varUnk">The var unk.</param>
        /// <param name="varEvent">The var event.</param>
        void ProcessContextMenuInfo(object varUnk, object varEvent);
    }

    /// <summary>
    /// A <c>DeskBand/BandObject/ToolBand</c> that puts a Button on a toolbar.
    /// </summary>
    [Guid("735ABC4C-9266-4008-9EF6-BC60BE8DE31F"),
    ClassInterface(ClassInterfaceType.AutoDual),
    BandObject("Post-it® Digital Notes", BandObjectStyle.Horizontal | BandObjectStyle.Windowed | BandObjectStyle.ExplorerToolbar,
HelpText = "Create a Post-it(R) Note.")]
    public partial class WELSATRO64BitBookMarkBar : WELSATRO64BitBandObject, IPDNBookMarkBar
    {
    }
}

#pragma warning restore 1591
