/*
 * Shows a plain string as a read-only-style flow document in which some words become clickable
 * links. Setting CustomText runs the change callback, and GetCustomDoc rebuilds the whole Document
 * from the new string. A word that begins with "@$" becomes a hyperlink to the rest of that word,
 * and every other word becomes plain text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Linq;

namespace MelleTor
{
    public class CustomTextBox : RichTextBox
    {
        #region Members  
        /// <summary>
        /// The default value is an empty string. The validate callback rejects null, so WPF throws
        /// ArgumentException when null is assigned.
        /// </summary>
        public static readonly DependencyProperty CustomTextProperty =
          DependencyProperty.Register("CustomText",
          typeof(String),
          typeof(CustomTextBox),
          new PropertyMetadata(String.Empty,
              new PropertyChangedCallback(CustomTextChangedCallback)),
             new ValidateValueCallback(CustomTextValidateCallback));
        #endregion
        #region - CallBack Functions

        /// <summary>
        /// Each change replaces the entire Document. Any edits made directly to the old document
        /// are lost.
        /// </summary>
        private static void CustomTextChangedCallback(DependencyObject obj,
                DependencyPropertyChangedEventArgs e)
        { 
            (obj as CustomTextBox).Document = GetCustomDoc(e.NewValue as string);
        }

        private static bool CustomTextValidateCallback(Object value)
        {
            return value != null;
        }

        #endregion CallBack functions

        public string CustomText
        {
            get { return (string)GetValue(CustomTextProperty); }
            set
            {
                SetValue(CustomTextProperty, value);
            }
        }

        /// <summary>
        /// Words are split on single spaces only, so a run of spaces produces empty words that each
        /// still add a space. Text joined by a newline counts as one word. For example, "see @$addr
        /// now" becomes the text "see", a link showing "addr", and the text "now", each followed by
        /// a space.
        /// </summary>
        static FlowDocument GetCustomDoc(string strLicText)
        {
            // Create flow document  
            FlowDocument doc = new FlowDocument();

            // Create paragraph object 
            Paragraph p = new Paragraph();
            //Code to remove space between paragraph
            p.Margin = new Thickness(0);

            //continue appending the text with existing text   
            var words = strLicText.Split(' ').ToList();
            foreach (string word in words)
            {
                if (word.StartsWith("@$"))
                {
                    string sURL = word.Substring(2, word.Length - 2);
                    Hyperlink link = new Hyperlink();
                    link.IsEnabled = true;
                    link.Inlines.Add(sURL);
                    // To apply styling to Hyperlink 
                    Style LinkStyle = Application.Current.FindResource("TIHyperLink") as Style;
                    if (LinkStyle != null)
                    {
                        link.Style = LinkStyle;
                    }
                    
                    // The Uri constructor throws for a string that is not an absolute URI. A bad
                    // link word therefore makes setting CustomText fail.
                    link.NavigateUri = new Uri(sURL);
                    link.RequestNavigate += (sender, args) =>
                    {
                        // A click opens the link through Process.Start with the default handler
                        // for that address.
                        System.Diagnostics.Process.Start(args.Uri.ToString());

                    };
                    p.Inlines.Add(link);
                }
                else
                {
                    p.Inlines.Add(word);
                }
                // A space is added after every word, the last one included, so the paragraph
                // always ends with a space.
                p.Inlines.Add(" ");
            }
            // Add paragraph in a flow document 
            doc.Blocks.Add(p);
            return doc;
        }
    }


}
