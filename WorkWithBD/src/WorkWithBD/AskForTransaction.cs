/*
 * This dialog shows the pending actions in Transaction.command_for_user, one per line, and returns
 * Yes or No through its DialogResult. Enter means Yes and Esc means No. Each button's DialogResult
 * closes a modal dialog by itself.
 */
using System.Drawing;
using System.Windows.Forms;

namespace WorkWithBD
{
    /// <summary>
    /// Запрос подтверждения изменений БД: список действий транзакции (Transaction.command_for_user),
    /// ответ - Yes или No.
    /// </summary>
    public class AskForTransaction : Form
    {
        public AskForTransaction()
        {
            Text = "Подтверждение изменений базы данных";
            Size = new Size(600, 400);
            StartPosition = FormStartPosition.CenterParent;
            ListBox list = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true };
            // The list is copied when the dialog is built, so later changes to command_for_user
            // are not shown.
            list.Items.AddRange(Transaction.command_for_user.ToArray());
            Button yes = new Button { Text = "Выполнить", DialogResult = DialogResult.Yes, Dock = DockStyle.Right };
            Button no = new Button { Text = "Отменить", DialogResult = DialogResult.No, Dock = DockStyle.Right };
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            // Both buttons dock right and the last added docks first, so Отменить sits at the
            // right edge with Выполнить to its left.
            buttons.Controls.AddRange(new Control[] { yes, no });
            // The Fill list is added before the bottom panel, so the panel docks first and the
            // list takes the rest of the form.
            Controls.Add(list);
            Controls.Add(buttons);
            AcceptButton = yes;
            CancelButton = no;
        }
    }
}
