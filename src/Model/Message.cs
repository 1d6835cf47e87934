/*
 * Message is a notifying record with the same fields as GetMessageResponse plus DisplayStatus,
 * except that its READ property hands back a display label instead of the stored flag.
 * GetMessageParam pages a message query by customer and store, and UpdateMessageStatusParam names
 * one message by id.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Brarinex.App.Model
{
    public class Message : INotifyPropertyChanged
    {
        private string displayStatus;
        public string DisplayStatus
        {
            get
            {
                return displayStatus;
            }
            set
            {
                displayStatus = value;
                OnPropertyChanged();
            }
        }
        public string MSG_ID { get; set; }
        public string MSG_TITLE { get; set; }
        public string MSG_BODY { get; set; }
        public string UP_DATE { get; set; }
        public string DOWN_DATE { get; set; }
        public string CUST_NOX { get; set; }
        public string STATUS { get; set; }
        public string DOCX_NOX { get; set; }

        /// <summary>
        /// Raw read flag as received; only the READ setter writes it.
        /// </summary>
        private string read { get; set; }
        /// <summary>
        /// Returns "已讀" when the stored text is "true" in any letter case and "未讀" otherwise,
        /// including null or "1"; copying READ from one Message into another therefore turns a read
        /// flag into unread, because the label is not "true".
        /// </summary>
        public string READ {
            get
            {
                if (read != null && read.ToLower().Equals("true"))
                {
                    return "已讀";
                }

                return "未讀";
            }
            set
            {
                read = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class GetMessageResponse
    {
        public string MSG_ID { get; set; }
        public string MSG_TITLE { get; set; }
        public string MSG_BODY { get; set; }
        public string UP_DATE { get; set; }
        public string DOWN_DATE { get; set; }
        public string CUST_NOX { get; set; }
        public string STATUS { get; set; }
        public string DOCX_NOX { get; set; }
        public string READ { get; set; }
    }

    public class GetMessageParam
    {
        public string CUST_NOX { get; set; }
        public string STOR_CDX { get; set; }
        public string PAGEINDEX { get; set; }
    }

    public class UpdateMessageStatusParam
    {
        public string MessageId { get; set; }
    }
}
