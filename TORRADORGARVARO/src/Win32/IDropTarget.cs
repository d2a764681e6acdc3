/*
 * Declares drag-and-drop callbacks for a drop target, plus a check whether content is accepted.
 */
using System;
using System.Windows.Forms;

namespace TORRADOR.GARVARO.Win32
{
	public interface IDropTarget
	{
		bool QueryAcceptContent(DragEventArgs e);
		void DragEnter(DragEventArgs e);
		void DragOver(DragEventArgs e);
		void DragLeave(EventArgs e);
		void DragDrop(DragEventArgs e);
		void GiveFeedback(GiveFeedbackEventArgs e);
	}
}
