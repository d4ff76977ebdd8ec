/*
 * Shows a product's long name in a small centred window, as both the caption and the label text,
 * with an OK button that closes it; the same button is the accept button, so Enter also closes the
 * window.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DSDownloader
{
    /// <summary>
    /// The window that advertises a product: it shows the product's long name and closes with a button.
    /// </summary>
    internal class ProductAdvertiserForm : Form
    {
        internal readonly Label ProductNameLabel;
        internal readonly Button CloseButton;

        public ProductAdvertiserForm(string productLongName)
        {
            Text = productLongName;
            ClientSize = new Size(320, 120);
            StartPosition = FormStartPosition.CenterScreen;
            ProductNameLabel = new Label { Text = productLongName, AutoSize = false, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(10, 10, 300, 60) };
            CloseButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(120, 80, 80, 28) };
            // DialogResult OK by itself closes the form only when it is shown modally; this
            // handler also closes it when it is shown modelessly.
            CloseButton.Click += (sender, e) => Close();
            Controls.Add(ProductNameLabel);
            Controls.Add(CloseButton);
            AcceptButton = CloseButton;
        }
    }
}
