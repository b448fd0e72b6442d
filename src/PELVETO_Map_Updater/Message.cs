/*
 * Packages a message box's text, title, buttons, icon, default result and an optional detail
 * paragraph so it can be built once and shown later. ShowMessage appends the detail after a blank
 * line. When given a form, it shows the box through that form's Invoke so the box runs on the
 * form's UI thread; otherwise it shows the box on the calling thread.
 */
using System;
using System.Windows;
using System.Windows.Forms;

namespace QuanoFen
{
    public class Message
    {
        private string Text = "";
        private MessageBoxButton Buttons;
        private string Title = "";
        private MessageBoxImage Image;
        private MessageBoxResult DefaultResult = MessageBoxResult.OK;
        private string Description = "";

        public Message(string text, string title, MessageBoxButton buttons, MessageBoxImage image, MessageBoxResult defaultResult, string description)
        {
            Text = text;
            Title = title;
            Buttons = buttons;
            Image = image;
            DefaultResult = defaultResult;
            Description = description;
        }

        /// <summary>
        /// Control.Invoke blocks until the delegate has run, so Result is set before it is
        /// returned. If the invoke throws, Result stays MessageBoxResult.None.
        /// </summary>
        public MessageBoxResult ShowMessage(Form parent = null)
        {
            string text = Text;
            if (!string.IsNullOrWhiteSpace(Description))
            {
                text += "\n\n" + Description;
            }
            MessageBoxResult Result = MessageBoxResult.None;

            if (parent != null)
            {
                Invoke(() => {
                    Result = System.Windows.MessageBox.Show(text, Title, Buttons, Image, DefaultResult);
                }, parent);
            }
            else
            {
                Result = System.Windows.MessageBox.Show(text, Title, Buttons, Image, DefaultResult);
            }

            return Result;
        }

        /// <summary>
        /// Exceptions raised by the cross-thread call are swallowed here, so callers only see them
        /// as a None result.
        /// </summary>
        void Invoke(Action invoke, Form InvokeOn)
        {
            try
            {
                InvokeOn.Invoke((MethodInvoker)delegate
                {
                    invoke();
                });
            }
            catch (Exception)
            {
                return;
            }
        }
    }
}
