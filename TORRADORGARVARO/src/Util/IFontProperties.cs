/*
 * Describes a rich-text editing surface: its content as RTF or plain text, the selection range,
 * the font, alignment, colour, bullets and tabs, and commands for the clipboard, undo and redo,
 * and bold, italic and underline. Two events report changes to the text and to the font selection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TORRADOR.GARVARO.Util
{
	public interface IFontProperties
	{
		event EventHandler OnTextChng;
		event EventHandler OnFontSelChange;

		Font DefaultFont	{ set; }

		string		RtfSelected { get; set; }
		string		RtfRichText { get; set; }
		Font		RtfFont { get; set; }
		HorizontalAlignment	RtfTextAlign { get; set; }
		Size		RtfTextSize { get; set; }
		Color		RtfTextColor { get; set; }
		bool		RtfBullets { get; set; }
		int[]		RtfTabs { get; set; }
		/// <summary>
		/// These two colours are read-only here, so callers can read them but never assign them.
		/// </summary>
		Color		RtfActiveColor { get; }
		Color		RtfInActiveColor { get; }

		int			RtfSelectionStart { get; set; }
		int			RtfSelectionLength { get; set; }

		string		RtfPlainText { get; set; }

		bool		OnCanUndo { get; }
		bool		OnCanRedo { get; }

		/// <summary>
		/// Character and paragraph formatting are read and written as whole CharFormat and
		/// ParaFormat values.
		/// </summary>
		CharFormat	GetCharFormat();
		ParaFormat	GetParaFormat();
		void		SetParaFormat(ParaFormat fmt);
		void		SetCharFormat(CharFormat fmt);
		void		RtfSelectAll();
		void		RtfCutText();
		void		RtfCopyText();
		void		RtfPasteText();
		void		OnBold();
		void		OnUnderline();
		void		OnItalic();
		void		OnUndo();
		void		OnRedo();
		void		InsertDateTime();
		void		Focus();
	}
}
