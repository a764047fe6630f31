/*
 * Holds two thresholds for one sensor, picked out by SensorType and SensorNo: values Tha and Thb,
 * their modes Modea and Modeb, and a success flag for each. The object is meant for data binding,
 * and each setter raises PropertyChanged with its property name only when the value actually
 * changes. None of its members carry SQLite attributes.
 */
using System.ComponentModel;

namespace DraviNor.Model.Beans
{
    public class Thresholds : INotifyPropertyChanged
    {
        private byte sensorType;
        private int sensorNo;
        private float tha;
        private float thb;
        private int modea;
        private int modeb;
        private bool changeASuccess;
        private bool changeBSuccess;



        /// <summary> 
        /// Zdarzenie powodujące odświeżenie wyświetlanej wartości 
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        public byte SensorType { get => sensorType; set { if (sensorType != value) { sensorType = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SensorType")); } } }
        public int SensorNo { get => sensorNo; set { if (sensorNo != value) { sensorNo = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SensorNo")); } } }
        /// <summary>
        /// Float comparison here is exact, so a value that differs even in the last bit counts as a
        /// change and notifies.
        /// </summary>
        public float Tha { get => tha; set { if (tha != value) { tha = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Tha")); } } }
        public float Thb { get => thb; set { if (thb != value) { thb = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Thb")); } } }
        public int Modea { get => modea; set { if (modea != value) { modea = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Modea")); } } }
        public int Modeb { get => modeb; set { if (modeb != value) { modeb = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Modeb")); } } }

        /// <summary>
        /// There is one flag per threshold, A and B, kept separately. Each starts false, the
        /// default for bool.
        /// </summary>
        public bool ChangeASuccess { get => changeASuccess; set { if (changeASuccess != value) { changeASuccess = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ChangeASuccess")); } } }
        public bool ChangeBSuccess { get => changeBSuccess; set { if (changeBSuccess != value) { changeBSuccess = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ChangeBSuccess")); } } }
    }
}
