/*
 * Stores one row of 64 on/off inputs together with an Id and a Site number. The SQLite library
 * maps the row through its attributes, and bound views can observe it through
 * INotifyPropertyChanged. Each InputN property wraps a private field and raises PropertyChanged
 * only when its value really changes. The index-based Get and Set reach the same 64 fields by
 * number (0 to 63) and bypass the properties, so they raise no events. CopyState pushes this
 * object's inputs into another instance through that instance's setters, while Clone builds a new,
 * independent instance that also carries Id and Site.
 */
using System.ComponentModel;
using SQLite;


namespace DraviNor.Model.Beans
{
    /// <summary>
    /// There is no constructor, so a new instance starts with Id 0, Site 0 and all 64 inputs false,
    /// which are the field defaults. The class holds only value-type state (ints and bools) plus
    /// the event, which matters for how Clone and CopyState behave.
    /// </summary>
    public class InputSet : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until a handler subscribes. Every setter raises it through the
        /// null-conditional call, so changing a property with no subscribers is a no-op. Handlers
        /// run synchronously inside the setter, on whatever thread made the assignment.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Backing value for Id. It stays 0 on a new object until it is assigned, either by the
        /// caller or by the SQLite library when it fills in the auto-increment key.
        /// </summary>
        private int id;
        /// <summary>
        /// Backing value for Site. It is not range-checked, so any int, including zero or a
        /// negative number, is accepted. Clone copies it and CopyState does not.
        /// </summary>
        private int site;
        /// <summary>
        /// The 64 input fields run from input0 to input63. Each number matches both the property
        /// name (Input0 to Input63) and the case label used by Get and Set. Both access paths read
        /// and write these same fields, so a value written through one path is seen at once through
        /// the other.
        /// </summary>
        private bool input0;
        private bool input1;
        private bool input2;        
        private bool input3;
        private bool input4;
        private bool input5;
        private bool input6;
        private bool input7;
        private bool input8;
        private bool input9;
        private bool input10;
        private bool input11;
        private bool input12;
        private bool input13;
        private bool input14;
        private bool input15;        
        private bool input16;
        private bool input17;
        private bool input18;
        private bool input19;
        private bool input20;
        private bool input21;
        private bool input22;
        private bool input23;
        private bool input24;
        private bool input25;
        private bool input26;
        private bool input27;        
        private bool input28;
        private bool input29;
        private bool input30;
        private bool input31;
        private bool input32;
        private bool input33;
        private bool input34;
        private bool input35;
        private bool input36;
        private bool input37;
        private bool input38;
        private bool input39;        
        private bool input40;
        private bool input41;
        private bool input42;
        private bool input43;
        private bool input44;
        private bool input45;
        private bool input46;
        private bool input47;
        private bool input48;
        private bool input49;
        private bool input50;
        private bool input51;        
        private bool input52;
        private bool input53;
        private bool input54;
        private bool input55;
        private bool input56;
        private bool input57;
        private bool input58;
        private bool input59;
        private bool input60;
        private bool input61;
        private bool input62;
        private bool input63;

        /// <summary>
        /// Marked as the table's key with auto-increment. Its setter follows the same
        /// change-checked pattern as every other property, so assigning the Id an object already
        /// holds raises nothing.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id
        {
            get { return id; }
            set
            {
                // The value is compared before it is stored, so writing back an unchanged value
                // produces no event. For example, loading Id 7 into an object that already has Id
                // 7 stays silent. This also stops a two-way binding that echoes the value it just
                // received from firing again.
                if (id != value)
                {
                    // The field is updated before the event fires, so a handler that reads Id
                    // inside its callback sees the new value, not the old one.
                    id = value;
                    // nameof yields the string "Id", which stays correct if the property is
                    // renamed. The null-conditional call skips raising when no handler is
                    // attached.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Id)));
                }
            }
        }

        /// <summary>
        /// Uses the same change-checked notify pattern as Id. No code here links Site to any input
        /// or to Id.
        /// </summary>
        public int Site
        {
            get { return site; }
            set
            {
                // The equality guard matters most here, because the input properties and Site are
                // all written in bulk by Clone. Writes that do not change the value stay silent.
                if (site != value)
                {
                    site = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Site)));
                }
            }
        }

        /// <summary>
        /// Input0 through Input63 all use this template. The getter returns the field, and the
        /// setter ignores a value equal to the current one. Otherwise the setter stores the value
        /// and raises PropertyChanged with the property's own name. Worked example: if Input0 is
        /// false, setting it to true raises one event named "Input0". Setting it to true again
        /// raises nothing, and setting it back to false raises a second event.
        /// </summary>
        public bool Input0
        {
            get { return input0; }
            set
            {
                if (input0 != value)
                {
                    input0 = value;
                    // The event is raised only after input0 holds the new value, so a handler that
                    // calls Get(0) or reads Input0 already sees the updated state.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input0)));
                }
            }
        }

        /// <summary>
        /// The number in the property name is the index that Get and Set use. Input1 and Get(1)
        /// read the same field, and Set(1, value) writes the field behind Input1, though without an
        /// event.
        /// </summary>
        public bool Input1
        {
            get { return input1; }
            set
            {
                if (input1 != value)
                {
                    input1 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input1)));
                }
            }
        }

        public bool Input2
        {
            get { return input2; }
            set
            {
                if (input2 != value)
                {
                    input2 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input2)));
                }
            }
        }

        public bool Input3
        {
            get { return input3; }
            set
            {
                if (input3 != value)
                {
                    input3 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input3)));
                }
            }
        }

        public bool Input4
        {
            get { return input4; }
            set
            {
                if (input4 != value)
                {
                    input4 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input4)));
                }
            }
        }

        public bool Input5
        {
            get { return input5; }
            set
            {
                if (input5 != value)
                {
                    input5 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input5)));
                }
            }
        }

        public bool Input6
        {
            get { return input6; }
            set
            {
                if (input6 != value)
                {
                    input6 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input6)));
                }
            }
        }

        public bool Input7
        {
            get { return input7; }
            set
            {
                if (input7 != value)
                {
                    input7 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input7)));
                }
            }
        }

        public bool Input8
        {
            get { return input8; }
            set
            {
                if (input8 != value)
                {
                    input8 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input8)));
                }
            }
        }

        public bool Input9
        {
            get { return input9; }
            set
            {
                if (input9 != value)
                {
                    input9 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input9)));
                }
            }
        }

        /// <summary>
        /// Two-digit indices map one-to-one in the same way. nameof produces "Input10", and case 10
        /// in Get and Set touches input10. A handler can therefore parse the number out of
        /// PropertyName to find the matching index.
        /// </summary>
        public bool Input10
        {
            get { return input10; }
            set
            {
                if (input10 != value)
                {
                    input10 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input10)));
                }
            }
        }

        public bool Input11
        {
            get { return input11; }
            set
            {
                if (input11 != value)
                {
                    input11 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input11)));
                }
            }
        }

        public bool Input12
        {
            get { return input12; }
            set
            {
                if (input12 != value)
                {
                    input12 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input12)));
                }
            }
        }

        public bool Input13
        {
            get { return input13; }
            set
            {
                if (input13 != value)
                {
                    input13 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input13)));
                }
            }
        }

        public bool Input14
        {
            get { return input14; }
            set
            {
                if (input14 != value)
                {
                    input14 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input14)));
                }
            }
        }

        public bool Input15
        {
            get { return input15; }
            set
            {
                if (input15 != value)
                {
                    input15 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input15)));
                }
            }
        }

        public bool Input16
        {
            get { return input16; }
            set
            {
                if (input16 != value)
                {
                    input16 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input16)));
                }
            }
        }

        public bool Input17
        {
            get { return input17; }
            set
            {
                if (input17 != value)
                {
                    input17 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input17)));
                }
            }
        }

        public bool Input18
        {
            get { return input18; }
            set
            {
                if (input18 != value)
                {
                    input18 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input18)));
                }
            }
        }

        public bool Input19
        {
            get { return input19; }
            set
            {
                if (input19 != value)
                {
                    input19 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input19)));
                }
            }
        }

        /// <summary>
        /// Each input property is independent of the others. Setting Input20 never changes or
        /// notifies any other input, so a caller that changes several inputs receives one event per
        /// input that actually changed.
        /// </summary>
        public bool Input20
        {
            get { return input20; }
            set
            {
                if (input20 != value)
                {
                    input20 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input20)));
                }
            }
        }

        public bool Input21
        {
            get { return input21; }
            set
            {
                if (input21 != value)
                {
                    input21 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input21)));
                }
            }
        }

        public bool Input22
        {
            get { return input22; }
            set
            {
                if (input22 != value)
                {
                    input22 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input22)));
                }
            }
        }

        public bool Input23
        {
            get { return input23; }
            set
            {
                if (input23 != value)
                {
                    input23 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input23)));
                }
            }
        }

        public bool Input24
        {
            get { return input24; }
            set
            {
                if (input24 != value)
                {
                    input24 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input24)));
                }
            }
        }

        public bool Input25
        {
            get { return input25; }
            set
            {
                if (input25 != value)
                {
                    input25 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input25)));
                }
            }
        }

        public bool Input26
        {
            get { return input26; }
            set
            {
                if (input26 != value)
                {
                    input26 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input26)));
                }
            }
        }

        public bool Input27
        {
            get { return input27; }
            set
            {
                if (input27 != value)
                {
                    input27 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input27)));
                }
            }
        }
        public bool Input28
        {
            get { return input28; }
            set
            {
                if (input28 != value)
                {
                    input28 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input28)));
                }
            }
        }

        public bool Input29
        {
            get { return input29; }
            set
            {
                if (input29 != value)
                {
                    input29 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input29)));
                }
            }
        }

        public bool Input30
        {
            get { return input30; }
            set
            {
                if (input30 != value)
                {
                    input30 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input30)));
                }
            }
        }

        public bool Input31
        {
            get { return input31; }
            set
            {
                if (input31 != value)
                {
                    input31 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input31)));
                }
            }
        }

        public bool Input32
        {
            get { return input32; }
            set
            {
                if (input32 != value)
                {
                    input32 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input32)));
                }
            }
        }

        public bool Input33
        {
            get { return input33; }
            set
            {
                if (input33 != value)
                {
                    input33 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input33)));
                }
            }
        }

        public bool Input34
        {
            get { return input34; }
            set
            {
                if (input34 != value)
                {
                    input34 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input34)));
                }
            }
        }

        public bool Input35
        {
            get { return input35; }
            set
            {
                if (input35 != value)
                {
                    input35 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input35)));
                }
            }
        }

        public bool Input36
        {
            get { return input36; }
            set
            {
                if (input36 != value)
                {
                    input36 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input36)));
                }
            }
        }

        public bool Input37
        {
            get { return input37; }
            set
            {
                if (input37 != value)
                {
                    input37 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input37)));
                }
            }
        }

        public bool Input38
        {
            get { return input38; }
            set
            {
                if (input38 != value)
                {
                    input38 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input38)));
                }
            }
        }

        public bool Input39
        {
            get { return input39; }
            set
            {
                if (input39 != value)
                {
                    input39 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input39)));
                }
            }
        }

        /// <summary>
        /// For example, turning on both Input40 and Input41 from false gives two separate events,
        /// in the order the assignments happen. Turning on Input40 when it is already true gives no
        /// event.
        /// </summary>
        public bool Input40
        {
            get { return input40; }
            set
            {
                if (input40 != value)
                {
                    input40 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input40)));
                }
            }
        }
        public bool Input41
        {
            get { return input41; }
            set
            {
                if (input41 != value)
                {
                    input41 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input41)));
                }
            }
        }

        public bool Input42
        {
            get { return input42; }
            set
            {
                if (input42 != value)
                {
                    input42 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input42)));
                }
            }
        }

        public bool Input43
        {
            get { return input43; }
            set
            {
                if (input43 != value)
                {
                    input43 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input43)));
                }
            }
        }

        public bool Input44
        {
            get { return input44; }
            set
            {
                if (input44 != value)
                {
                    input44 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input44)));
                }
            }
        }

        public bool Input45
        {
            get { return input45; }
            set
            {
                if (input45 != value)
                {
                    input45 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input45)));
                }
            }
        }

        public bool Input46
        {
            get { return input46; }
            set
            {
                if (input46 != value)
                {
                    input46 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input46)));
                }
            }
        }

        public bool Input47
        {
            get { return input47; }
            set
            {
                if (input47 != value)
                {
                    input47 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input47)));
                }
            }
        }

        public bool Input48
        {
            get { return input48; }
            set
            {
                if (input48 != value)
                {
                    input48 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input48)));
                }
            }
        }

        public bool Input49
        {
            get { return input49; }
            set
            {
                if (input49 != value)
                {
                    input49 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input49)));
                }
            }
        }

        public bool Input50
        {
            get { return input50; }
            set
            {
                if (input50 != value)
                {
                    input50 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input50)));
                }
            }
        }

        public bool Input51
        {
            get { return input51; }
            set
            {
                if (input51 != value)
                {
                    input51 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input51)));
                }
            }
        }
        public bool Input52
        {
            get { return input52; }
            set
            {
                if (input52 != value)
                {
                    input52 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input52)));
                }
            }
        }

        public bool Input53
        {
            get { return input53; }
            set
            {
                if (input53 != value)
                {
                    input53 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input53)));
                }
            }
        }

        public bool Input54
        {
            get { return input54; }
            set
            {
                if (input54 != value)
                {
                    input54 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input54)));
                }
            }
        }

        public bool Input55
        {
            get { return input55; }
            set
            {
                if (input55 != value)
                {
                    input55 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input55)));
                }
            }
        }

        public bool Input56
        {
            get { return input56; }
            set
            {
                if (input56 != value)
                {
                    input56 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input56)));
                }
            }
        }

        public bool Input57
        {
            get { return input57; }
            set
            {
                if (input57 != value)
                {
                    input57 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input57)));
                }
            }
        }

        public bool Input58
        {
            get { return input58; }
            set
            {
                if (input58 != value)
                {
                    input58 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input58)));
                }
            }
        }

        public bool Input59
        {
            get { return input59; }
            set
            {
                if (input59 != value)
                {
                    input59 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input59)));
                }
            }
        }

        public bool Input60
        {
            get { return input60; }
            set
            {
                if (input60 != value)
                {
                    input60 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input60)));
                }
            }
        }

        public bool Input61
        {
            get { return input61; }
            set
            {
                if (input61 != value)
                {
                    input61 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input61)));
                }
            }
        }

        public bool Input62
        {
            get { return input62; }
            set
            {
                if (input62 != value)
                {
                    input62 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input62)));
                }
            }
        }

        /// <summary>
        /// This is the highest-numbered input. Index 63 is the last value that Get and Set accept,
        /// and any index of 64 or more falls outside all 64 properties and cases.
        /// </summary>
        public bool Input63
        {
            get { return input63; }
            set
            {
                if (input63 != value)
                {
                    input63 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input63)));
                }
            }
        }
       
        /// <summary>
        /// Copies in the direction from this object into the argument: the parameter is the
        /// destination, not the source. Only the 64 inputs are copied. The destination keeps its
        /// own Id and Site, so its row identity and site do not change. Each assignment goes
        /// through the destination's setters, so it raises PropertyChanged only for inputs whose
        /// value differs. If set is null, the first assignment throws a NullReferenceException
        /// before anything is copied. If set is this same object, every value is unchanged and no
        /// events fire.
        /// </summary>
        public void CopyState(InputSet set)
        {
            // Inputs are copied in ascending order, 0 to 63. A handler on the destination that
            // fires partway through sees a mixed state. For example, when the "Input5" event
            // fires, inputs 6 to 63 of the destination still hold their previous values.
            set.Input0 = Input0;
            set.Input1 = Input1;
            set.Input2 = Input2;
            set.Input3 = Input3;
            set.Input4 = Input4;
            set.Input5 = Input5;
            set.Input6 = Input6;
            set.Input7 = Input7;
            set.Input8 = Input8;
            set.Input9 = Input9;
            set.Input10 = Input10;
            set.Input11 = Input11;
            set.Input12 = Input12;
            set.Input13 = Input13;
            set.Input14 = Input14;
            set.Input15 = Input15;
            set.Input16 = Input16;
            set.Input17 = Input17;
            set.Input18 = Input18;
            set.Input19 = Input19;
            set.Input20 = Input20;
            set.Input21 = Input21;
            set.Input22 = Input22;
            set.Input23 = Input23;
            set.Input24 = Input24;
            set.Input25 = Input25;
            set.Input26 = Input26;
            set.Input27 = Input27;
            set.Input28 = Input28;
            set.Input29 = Input29;
            set.Input30 = Input30;
            set.Input31 = Input31;
            set.Input32 = Input32;
            set.Input33 = Input33;
            set.Input34 = Input34;
            set.Input35 = Input35;
            set.Input36 = Input36;
            set.Input37 = Input37;
            set.Input38 = Input38;
            set.Input39 = Input39;
            set.Input40 = Input40;
            set.Input41 = Input41;
            set.Input42 = Input42;
            set.Input43 = Input43;
            set.Input44 = Input44;
            set.Input45 = Input45;
            set.Input46 = Input46;
            set.Input47 = Input47;
            set.Input48 = Input48;
            set.Input49 = Input49;
            set.Input50 = Input50;
            set.Input51 = Input51;
            set.Input52 = Input52;
            set.Input53 = Input53;
            set.Input54 = Input54;
            set.Input55 = Input55;
            set.Input56 = Input56;
            set.Input57 = Input57;
            set.Input58 = Input58;
            set.Input59 = Input59;
            set.Input60 = Input60;
            set.Input61 = Input61;
            set.Input62 = Input62;
            set.Input63 = Input63;
        }        

        /// <summary>
        /// Maps a numeric index to its field through a switch and reads the field directly, so the
        /// result is always the same value the matching property returns. The valid range is 0 to
        /// 63. Any other index falls through to the final return.
        /// </summary>
        public bool Get(int no)
        {
            // Each case label is a constant index tied to one field. Worked example: no = 12
            // matches case 12 and returns input12, the same value as Input12.
            switch (no)
            {
                case 0: return input0;
                case 1: return input1;
                case 2: return input2;
                case 3: return input3;
                case 4: return input4;
                case 5: return input5;
                case 6: return input6;
                case 7: return input7;
                case 8: return input8;
                case 9: return input9;
                case 10: return input10;
                case 11: return input11;
                case 12: return input12;
                case 13: return input13;
                case 14: return input14;
                case 15: return input15;
                case 16: return input16;
                case 17: return input17;
                case 18: return input18;
                case 19: return input19;
                case 20: return input20;
                case 21: return input21;
                case 22: return input22;
                case 23: return input23;
                case 24: return input24;
                case 25: return input25;
                case 26: return input26;
                case 27: return input27;
                case 28: return input28;
                case 29: return input29;
                case 30: return input30;
                case 31: return input31;
                case 32: return input32;
                case 33: return input33;
                case 34: return input34;
                case 35: return input35;
                case 36: return input36;
                case 37: return input37;
                case 38: return input38;
                case 39: return input39;
                case 40: return input40;
                case 41: return input41;
                case 42: return input42;
                case 43: return input43;
                case 44: return input44;
                case 45: return input45;
                case 46: return input46;
                case 47: return input47;
                case 48: return input48;
                case 49: return input49;
                case 50: return input50;
                case 51: return input51;
                case 52: return input52;
                case 53: return input53;
                case 54: return input54;
                case 55: return input55;
                case 56: return input56;
                case 57: return input57;
                case 58: return input58;
                case 59: return input59;
                case 60: return input60;
                case 61: return input61;
                case 62: return input62;
                case 63: return input63;
            }
            // Reached only when no case matched, that is for a negative index or one of 64 or
            // more. Get(64) and Get(-1) both return false, which looks the same as a valid input
            // that is off, so callers cannot use the result to detect a bad index.
            return false;
        }

        /// <summary>
        /// Writes the field directly rather than through the property, so PropertyChanged is not
        /// raised even when the value changes. Set(7, true) updates what Input7 and Get(7) return,
        /// but subscribers receive no "Input7" event. An index outside 0 to 63 matches no case, and
        /// the call returns having changed nothing. For example, Set(-1, true) and Set(64, true)
        /// both leave every field as it was.
        /// </summary>
        public void Set(int no, bool value)
        {
            switch (no)
            {
                // Each case assigns one field and then breaks, so exactly one input changes per
                // call. No other input, nor Id or Site, is ever touched.
                case 0: input0 = value; break;
                case 1: input1 = value; break;
                case 2: input2 = value; break;
                case 3: input3 = value; break;
                case 4: input4 = value; break;
                case 5: input5 = value; break;
                case 6: input6 = value; break;
                case 7: input7 = value; break;
                case 8: input8 = value; break;
                case 9: input9 = value; break;
                case 10: input10 = value; break;
                case 11: input11 = value; break;
                case 12: input12 = value; break;
                case 13: input13 = value; break;
                case 14: input14 = value; break;
                case 15: input15 = value; break;
                case 16: input16 = value; break;
                case 17: input17 = value; break;
                case 18: input18 = value; break;
                case 19: input19 = value; break;
                case 20: input20 = value; break;
                case 21: input21 = value; break;
                case 22: input22 = value; break;
                case 23: input23 = value; break;
                case 24: input24 = value; break;
                case 25: input25 = value; break;
                case 26: input26 = value; break;
                case 27: input27 = value; break;
                case 28: input28 = value; break;
                case 29: input29 = value; break;
                case 30: input30 = value; break;
                case 31: input31 = value; break;
                case 32: input32 = value; break;
                case 33: input33 = value; break;
                case 34: input34 = value; break;
                case 35: input35 = value; break;
                case 36: input36 = value; break;
                case 37: input37 = value; break;
                case 38: input38 = value; break;
                case 39: input39 = value; break;
                case 40: input40 = value; break;
                case 41: input41 = value; break;
                case 42: input42 = value; break;
                case 43: input43 = value; break;
                case 44: input44 = value; break;
                case 45: input45 = value; break;
                case 46: input46 = value; break;
                case 47: input47 = value; break;
                case 48: input48 = value; break;
                case 49: input49 = value; break;
                case 50: input50 = value; break;
                case 51: input51 = value; break;
                case 52: input52 = value; break;
                case 53: input53 = value; break;
                case 54: input54 = value; break;
                case 55: input55 = value; break;
                case 56: input56 = value; break;
                case 57: input57 = value; break;
                case 58: input58 = value; break;
                case 59: input59 = value; break;
                case 60: input60 = value; break;
                case 61: input61 = value; break;
                case 62: input62 = value; break;
                // This is the last case. Once the switch completes, the method returns without
                // further action, so a caller gets no signal of whether the index matched.
                case 63: input63 = value; break;
            }
        }
        
       

        /// <summary>
        /// Builds a new instance that carries Id, Site and all 64 inputs, unlike CopyState, which
        /// leaves out the first two. Because every member is an int or a bool, the copy is fully
        /// independent: later changes to either object do not show in the other. The clone keeps
        /// the same Id as its source, so both objects hold the same primary-key value. Handlers
        /// attached to the source's PropertyChanged are not carried over, and the clone starts with
        /// no subscribers.
        /// </summary>
        public InputSet Clone()
        {
            // The object initializer runs the setters in order, Id, Site, then Input0 to Input63,
            // on the freshly built object. No handler can be attached yet, so none of these
            // assignments reaches anyone. Values that equal the defaults (0 or false) are skipped
            // by each setter's equality check.
            return new InputSet
            {
                Id = Id,
                Site = this.Site,
                Input0 = Input0,
                Input1 = Input1,
                Input2 = Input2,
                Input3 = Input3,
                Input4 = Input4,
                Input5 = Input5,
                Input6 = Input6,
                Input7 = Input7,
                Input8 = Input8,
                Input9 = Input9,
                Input10 = Input10,
                Input11 = Input11,
                Input12 = Input12,
                Input13 = Input13,
                Input14 = Input14,
                Input15 = Input15,
                Input16 = Input16,
                Input17 = Input17,
                Input18 = Input18,
                Input19 = Input19,
                Input20 = Input20,
                Input21 = Input21,
                Input22 = Input22,
                Input23 = Input23,
                Input24 = Input24,
                Input25 = Input25,
                Input26 = Input26,
                Input27 = Input27,
                Input28 = Input28,
                Input29 = Input29,
                Input30 = Input30,
                Input31 = Input31,
                Input32 = Input32,
                Input33 = Input33,
                Input34 = Input34,
                Input35 = Input35,
                Input36 = Input36,
                Input37 = Input37,
                Input38 = Input38,
                Input39 = Input39,
                Input40 = Input40,
                Input41 = Input41,
                Input42 = Input42,
                Input43 = Input43,
                Input44 = Input44,
                Input45 = Input45,
                Input46 = Input46,
                Input47 = Input47,
                Input48 = Input48,
                Input49 = Input49,
                Input50 = Input50,
                Input51 = Input51,
                Input52 = Input52,
                Input53 = Input53,
                Input54 = Input54,
                Input55 = Input55,
                Input56 = Input56,
                Input57 = Input57,
                Input58 = Input58,
                Input59 = Input59,
                Input60 = Input60,
                Input61 = Input61,
                Input62 = Input62,
                Input63 = Input63
            };
        }
    }
}
