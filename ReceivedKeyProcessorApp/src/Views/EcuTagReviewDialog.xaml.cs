/*
 * A modal window shows a header and a review text, with buttons to copy the text to the clipboard
 * or to close. Static helpers build such text: one renders a template field as an aligned line
 * that notes hardcoded values, and one renders bytes as a hex dump.
 */
using System;
using System.Text;
using System.Windows;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Helpers;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.Views;

public partial class EcuTagReviewDialog : Window
{
    public EcuTagReviewDialog(string headerText, string reviewText)
    {
        InitializeComponent();
        DialogTheming.Apply(this);
        HeaderText.Text = headerText;
        ReviewBox.Text = reviewText;
    }

    private void Copy_Click(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(ReviewBox.Text);
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    public static string FormatField(MIDSJTRSTemplateField field)
    {
        var hardcodedMark = field.IsHardcoded ? " [hardcoded]" : string.Empty;
        // The field name is padded to 28 columns, so values line up; a longer name pushes its
        // value to the right.
        return $"  {field.FieldName,-28} {field.DisplayValue}{hardcodedMark}";
    }

    public static string FormatHex(byte[] bytes)
    {
        var sb = new StringBuilder();
        const int bytesPerRow = 16;

        // Each row holds a four-digit hex offset, 16 bytes in two groups of eight, then their
        // characters. For example, 20 bytes give two rows; the second starts at 0010, has 4 bytes
        // and 12 blank slots, so its character column lines up with the first. An empty array
        // gives an empty string.
        for (var offset = 0; offset < bytes.Length; offset += bytesPerRow)
        {
            var sbLine = new StringBuilder($"{offset:X4}  ");

            for (int i = 0; i < bytesPerRow; i++)
            {
                if (offset + i < bytes.Length)
                    sbLine.Append($"{bytes[offset + i]:X2} ");
                else
                    sbLine.Append("   ");

                if (i == 7)
                    sbLine.Append(' ');
            }

            sbLine.Append(' ');

            for (int i = offset; i < Math.Min(offset + bytesPerRow, bytes.Length); i++)
            {
                char c = (char)bytes[i];
                // Bytes outside printable ASCII (0x20 to 0x7E) are shown as '.'.
                sbLine.Append(c >= 0x20 && c < 0x7F ? c : '.');
            }

            sb.AppendLine(sbLine.ToString());
        }

        return sb.ToString();
    }
}
