/*
 * Shows a read-only summary of one key segment together with its edition and short title, filling
 * text blocks once in the constructor. Numeric codes are turned into names through seed-data
 * lookups, and the segment's Base64 key field is decoded into a byte array kept on the window.
 * That array feeds a toggle button that shows or hides a hex dump, and the close button ends the
 * dialog with a false result.
 */
using ReceivedKeyProcessorApp.Domain.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace ReceivedKeyProcessorApp.Dialogs
{
    public partial class SegmentPropertiesDialog : Window
    {
        private Segment _segment;
        /// <summary>
        /// Starts empty so the show button yields "(No key material)" rather than failing if
        /// nothing was decoded; PopulateFields replaces it.
        /// </summary>
        private byte[] _keyMaterialBytes = System.Array.Empty<byte>();

        public SegmentPropertiesDialog(ShortTitle shortTitle, Edition edition, Segment segment)
        {
            // InitializeComponent must run first because PopulateFields writes to the named text
            // blocks it creates.
            InitializeComponent();
            _segment = segment;
            PopulateFields(shortTitle, edition, segment);
        }

        /// <summary>
        /// Calls getSeedData afresh on each lookup and returns the name of the first entry whose id
        /// matches, or a placeholder such as "(Unknown: 7)" when none does.
        /// </summary>
        private string ResolveLookup<T>(int id, System.Func<List<T>> getSeedData, System.Func<T, int> getId, System.Func<T, string> getName)
            where T : class
        {
            var item = getSeedData().FirstOrDefault(m => getId(m) == id);
            return item != null ? getName(item) : $"(Unknown: {id})";
        }

        private void PopulateFields(ShortTitle shortTitle, Edition edition, Segment segment)
        {
            // Short Title
            ShortTitleNameTextBlock.Text = shortTitle?.NationalShortTitle ?? "(none)";
            // A null short title passes id 0, so this shows the seed entry with id 0 if one
            // exists, otherwise "(Unknown: 0)"; the edition lookups below behave the same way.
            MaterialTypeTextBlock.Text = ResolveLookup(shortTitle?.MaterialType ?? 0, () => MaterialType.GetSeedData(), m => m.MaterialTypeId, m => m.Name);

            // Edition
            EditionNameTextBlock.Text = edition?.EditionName ?? "(none)";
            ClassificationTextBlock.Text = ResolveLookup(edition?.Classification ?? 0, () => Classification.GetSeedData(), m => m.ClassificationId, m => m.Name);
            KeyUseTextBlock.Text = ResolveLookup(edition?.KeyUse ?? 0, () => KeyUse.GetSeedData(), m => m.KeyUseId, m => m.Name);
            OwnershipTextBlock.Text = ResolveLookup(edition?.NATOOwnership ?? 0, () => Ownership.GetSeedData(), m => m.OwnershipId, m => m.Name);
            ALCNameTextBlock.Text = ResolveLookup(edition?.ALC ?? 0, () => AccountingLegendCode.GetSeedData(), m => m.AccountingLegendCodeId, m => m.Name);
            // If edition is null the whole conditional chain yields null, so "(none)" appears
            // instead of a register value.
            RegisterTextBlock.Text = edition?.Register.ToString() ?? "(none)";
            EffectiveDateTextBlock.Text = edition?.EffectiveDate ?? "(none)";
            SupersessionDateTextBlock.Text = edition?.SupersessionDate ?? "(none)";
            CryptoDurationTextBlock.Text = edition?.CryptoDuration ?? "(none)";

            // Segment
            SegmentNumberTextBlock.Text = segment.Number.ToString();
            // Unlike shortTitle and edition, segment is read without null-conditional access, so
            // callers must pass a non-null segment.
            KeyTypeTextBlock.Text = ResolveLookup(segment.KeyType, () => KeyType.GetSeedData(), m => m.KeyTypeId, m => m.Name);
            KeyStatusTextBlock.Text = ResolveLookup(segment.KeyStatus, () => KeyStatus.GetSeedData(), m => m.KeyStatusId, m => m.Name);
            TextIdTextBlock.Text = segment.TextID ?? "(none)";
            SegmentEffectiveDateTextBlock.Text = segment.SegmentEffectiveDate ?? "(none)";
            SegmentExpirationDateTextBlock.Text = segment.SegmentExpirationDate ?? "(none)";
            UIDTextBlock.Text = segment.UID.ToString();
            KeySourceTextBlock.Text = segment.KeySource.ToString();
            EncryptedKeySizeTextBlock.Text = segment.EncryptedKeySize.ToString();
            ContentEncodingTextBlock.Text = segment.ContentEncoding ?? "(none)";
            EncryptionTypeTextBlock.Text = segment.EncryptionType.ToString();
            RegisterNumberTextBlock.Text = segment.RegisterNumber.ToString();
            SegmentIdTextBlock.Text = segment.SegmentId.ToString();

            // Key material
            _keyMaterialBytes = ExtractKeyMaterialBytes(segment);
            KeyMaterialSizeTextBlock.Text = $"{_keyMaterialBytes.Length} bytes";
        }

        private byte[] ExtractKeyMaterialBytes(Segment segment)
        {
            // Null or empty text gives an empty array, shown as "0 bytes".
            if (string.IsNullOrEmpty(segment.EncryptedKey))
                return System.Array.Empty<byte>();

            try
            {
                // Text that is not valid Base64 throws here and ends up as an empty array in the
                // catch below.
                byte[] allBytes = System.Convert.FromBase64String(segment.EncryptedKey);

                // 96-byte format: skip the first 32 bytes and keep the next 48
                if (allBytes.Length == 96)
                {
                    // Keeps bytes 32 through 79; a decoded length other than 96 returns every byte
                    // unchanged.
                    return allBytes.Skip(32).Take(48).ToArray();
                }

                return allBytes;
            }
            catch
            {
                return System.Array.Empty<byte>();
            }
        }

        private void ShowKeyMaterialButton_Click(object sender, RoutedEventArgs e)
        {
            // Visibility doubles as the toggle state, and the hex text is rebuilt each time the
            // panel is opened.
            if (KeyMaterialHexBorder.Visibility == Visibility.Collapsed)
            {
                // Show hex display
                KeyMaterialHexBorder.Visibility = Visibility.Visible;
                ShowKeyMaterialButton.Content = "Hide Key Material (Hex)";

                // Display hex dump of the key material
                if (_keyMaterialBytes.Length > 0)
                {
                    KeyMaterialHexTextBox.Text = FormatHexDump(_keyMaterialBytes);
                }
                else
                {
                    KeyMaterialHexTextBox.Text = "(No key material)";
                }
            }
            else
            {
                // Hide hex display
                KeyMaterialHexBorder.Visibility = Visibility.Collapsed;
                ShowKeyMaterialButton.Content = "Show Key Material (Hex)";
            }
        }

        private string FormatHexDump(byte[] data)
        {
            var lines = new System.Collections.Generic.List<string>();

            // Writes one row per 16 bytes; for example, the row starting at byte 16 begins with
            // offset "0010: ".
            for (int i = 0; i < data.Length; i += 16)
            {
                var rowBytes = data.Skip(i).Take(16).ToArray();
                string offset = $"{i:X4}: ";
                string hexPart = string.Join(" ", rowBytes.Select(b => $"{b:X2}"));
                // Doubling the single separators gives two spaces between bytes, and rows shorter
                // than 33 characters are padded out to that width.
                hexPart = hexPart.Replace(" ", "  ").PadRight(33, ' ');

                // Bytes 32 through 126 print as their ASCII character, and every other byte prints
                // as a dot.
                string asciiPart = new string(rowBytes.Select(b => b >= 32 && b < 127 ? (char)b : '.').ToArray());

                lines.Add(offset + hexPart + "  " + asciiPart);
            }

            return string.Join("\n", lines);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to false makes the caller's ShowDialog return false.
            DialogResult = false;
            Close();
        }
    }
}
