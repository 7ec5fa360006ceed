/*
 * Builds one status line for a WPF multi-binding from two integer counts, files sent and then
 * files received, choosing the singular or plural resource string for each.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ViewerHostKeyPopup
{
    public class FileTransferTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type TargetType, object parameter, CultureInfo culture)
        {
            // Anything other than exactly two boxed ints, such as an unset binding value, gives an
            // empty string.
            if (values.Length == 2 && values[0] is int && values[1] is int)
            {
                int filesSent = (int)values[0];
                int filesReceived = (int)values[1];

                string sentText = filesSent == 1 ?  "1 " + Properties.strings.String_File_Sent : $"{filesSent} {Properties.strings.String_Files_Sent}";
                string receivedText = filesReceived == 1 ? "1 " + Properties.strings.String_File_Received : $"{filesReceived} {Properties.strings.String_Files_Received}";


                // Example: 1 sent and 3 received gives the singular sent text, a space, then "3"
                // and the plural received text; 0 and 0 falls through to the transfer-initiated
                // text.
                if (filesSent > 0 && filesReceived > 0)
                {
                    return sentText + " " + receivedText;
                }
                if (filesSent > 0)
                {
                    return sentText;
                }
                if (filesReceived > 0)
                {
                    return receivedText;
                }
                return Properties.strings.String_Transfer_Initiated;
            }
            
            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] TargetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
