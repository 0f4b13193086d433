/*
 * Holds three text lines for one list item. Each setter raises PropertyChanged with the property's
 * name only when it receives a different value, so bound UI can refresh.
 */
using System;
using System.ComponentModel;

namespace TransmissionRemote7
{
    public class ItemViewModel : INotifyPropertyChanged
    {
        private string _lineOne;

        public string LineOne
        {
            get
            {
                return _lineOne;
            }
            set
            {
                // String != compares contents, so assigning an equal but separate string raises no
                // event.
                if (value != _lineOne)
                {
                    _lineOne = value;
                    NotifyPropertyChanged("LineOne");
                }
            }
        }

        private string _lineTwo;

        public string LineTwo
        {
            get
            {
                return _lineTwo;
            }
            set
            {
                if (value != _lineTwo)
                {
                    _lineTwo = value;
                    NotifyPropertyChanged("LineTwo");
                }
            }
        }

        private string _lineThree;
        public string LineThree
        {
            get
            {
                return _lineThree;
            }
            set
            {
                if (value != _lineThree)
                {
                    _lineThree = value;
                    NotifyPropertyChanged("LineThree");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            // Copies the delegate to a local before the null check, so a handler removed between
            // the check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
