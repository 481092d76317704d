/*
 * Drives ink pumps through two pump/vacuum boards, each given its own vacuum target, error range
 * and reading filter. Six head slots in HeadControl map a head name to a color code and a fill
 * pump number, and each slot holds fill, empty and recirculation deadlines. Public methods such as
 * Fill and Recirculate only move those deadlines. ProcessHeadEvents, called with one head name at
 * a time, compares them with the clock and issues the pump commands. Board operations that vary
 * are virtual hooks overridden by IrisInkControlWhite, and purge completions from either board are
 * re-raised as this object's PurgeDoneEvent.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Xml.Xsl;
using System.Xml.XPath;
using VeltaDex;
using VeltaDex.Ink;

namespace VeltaDex.Iris
{
	public class IrisInkControl:IDisposable
	{
		// color numbers
		// 0- light cyan
		// 1- light magenta
		// 2- black
		// 3- magenta
		// 4- yellow
		// 5- cyan
		// 6- white
		
		//pump number defination
		protected const int cyanPump        =0;
		/// <summary>
		/// Fill pump numbers differ from both the slot index and the Colors value, e.g. cyan runs
		/// pump 0 but sits in slot 5.
		/// </summary>
		protected const int magentaPump     =1;
		protected const int yellowPump      =2;        
		protected const int blackPump       =3;
		protected const int lightMagentaPump =4;
		protected const int lightCyanPump	=5;
		
		protected const bool purgeActive    = true;
		
		/// <summary>
		/// Six slots indexed 0-5, all configured by the constructor; HeadSearch turns a head name
		/// into a slot index.
		/// </summary>
		protected IrisHeadControlBlock[] HeadControl;
		protected T1000InkVacXpressBootloader pumpController1;
		protected T1000InkVacXpressBootloader pumpController2;
        
		/// <summary>
		/// Raised through FireFillDoneEvent and FirePurgeDoneEvent; purge completions always carry
		/// null event args.
		/// </summary>
		public event FillDoneDelegate<InkRunDoneEventArgs> FillDoneEvent;
		public event PurgeDoneDelegate<InkRunDoneEventArgs> PurgeDoneEvent;

		/// <summary>
		/// Codes stored in each slot's Color; White (6) gets no slot in this class and is assigned
		/// by IrisInkControlWhite.
		/// </summary>
		protected enum Colors:int
		{
			LightCyan=0,
			LightMagenta,
			Black,
			Magenta,
			Yellow,
			Cyan,
			White
		}


        public IrisInkControl( double vacuumTargetInches, short vacuumErrorRange, short vacuumReadingFilter,
            double whiteVacuumTargetInches, short whiteVacuumErrorRange, short whiteVacuumReadingFilter )
		{
			// Each board object is created and initialised with its device name before any vacuum
			// settings are sent to it.
			pumpController1 = new T1000InkVacXpressBootloader( );
			pumpController1.Init( "pump001_pmp1" );

			// the secondary bootloader may not be present if this is an older machine
			pumpController2 = new T1000InkVacXpressBootloader( );
			pumpController2.Init( "pump001_pmp2" );

			// Every slot gets a Name below, so HeadSearch never meets an unnamed slot in this
			// class.
			this.HeadControl = new IrisHeadControlBlock[ 6 ];

			//setup vacuum regulator 1
			this.pumpController1.UpdateVacuumSettings(vacuumTargetInches, vacuumErrorRange,
				vacuumReadingFilter);
			// Both boards forward their purge-done notification the same way, with null args, so a
			// subscriber cannot tell which board finished.
			this.pumpController1.PurgeDoneEvent += delegate (object sender, EventArgs e)
				{this.FirePurgeDoneEvent(null);};

			//setup vacuum regultor 2
			this.pumpController2.UpdateVacuumSettings(whiteVacuumTargetInches, whiteVacuumErrorRange,
				whiteVacuumReadingFilter);
			this.pumpController2.PurgeDoneEvent += delegate (object sender, EventArgs e)
				{this.FirePurgeDoneEvent(null);};


			//initialize the pump numbers
			int index;
			index = (int)Colors.LightCyan;
			this.HeadControl[index].Name = "lightCyan";
			this.HeadControl[index].Color = index;
			this.HeadControl[index].FillPumpNumber = lightCyanPump;
			index = (int)Colors.LightMagenta;
			this.HeadControl[index].Name = "lightMagenta";
			this.HeadControl[index].Color = index;
			this.HeadControl[index].FillPumpNumber = lightMagentaPump;
			index = (int)Colors.Black;
			this.HeadControl[index].Name = "black";
			this.HeadControl[index].Color = index;
			this.HeadControl[index].FillPumpNumber = blackPump;
			// Slots 3 and 4 break the enum order: slot 3 is yellow with Color 4 and slot 4 is
			// magenta with Color 3, so a slot index is not a Colors value.
			index = 3;
			this.HeadControl[index].Name = "yellow";
			this.HeadControl[index].Color = (int)Colors.Yellow;
			this.HeadControl[index].FillPumpNumber = yellowPump;
			index = 4;
			this.HeadControl[index].Name = "magenta";
			this.HeadControl[index].Color = (int)Colors.Magenta;
			this.HeadControl[index].FillPumpNumber = magentaPump;
			index = (int)Colors.Cyan;
			this.HeadControl[index].Name = "cyan";
			this.HeadControl[index].Color = index;
			this.HeadControl[index].FillPumpNumber = cyanPump;
			// MinValue puts every deadline in the past, so no fill, empty or recirculation is
			// active until one is requested.
			for (int i = 0; i < 6; i++)
			{
				// Initialize event variables to some reasonable values
				this.HeadControl[i].StopEmptyTime = DateTime.MinValue;
				this.HeadControl[i].StopFillTime = DateTime.MinValue;
				this.HeadControl[i].StopRecirculationTime = DateTime.MinValue;
			}

		}

		/// <summary>
		/// Releases both pump boards, skipping any that was never created.
		/// </summary>
		public void Dispose()
		{
			if (this.pumpController1 != null)
			{
				this.pumpController1.Dispose();
			}
			if (this.pumpController2 != null)
			{
				this.pumpController2.Dispose();
			}
		}

		public void CheckDevices()
		{
			// be sure the controller is still there only one device is enough
			if( this.pumpController1 != null && this.pumpController1.IsValid == false )
			{
			}
		}

		/// <summary>
		/// Pass-through read of board 1's vacuum and shutdown state; board 2 has its own method
		/// below.
		/// </summary>
		public void GetBoard1PressureAndShutdown(out double vacuumInInchesOfWater, out bool shutdownActive)
		{
			this.pumpController1.GetPressureAndShutdown(out vacuumInInchesOfWater, out shutdownActive);
		}
        public void GetBoard2PressureAndShutdown(out double vacuumInInchesOfWater, out bool shutdownActive)
        {
            this.pumpController2.GetPressureAndShutdown(out vacuumInInchesOfWater, out shutdownActive);
        }

		//Event handlers

		protected void FireFillDoneEvent(InkRunDoneEventArgs e)
		{
			// Invoked only when there is a subscriber; the sender is always this object.
			if(FillDoneEvent!=null)
				FillDoneEvent(this,e);
		}
		protected void FirePurgeDoneEvent(InkRunDoneEventArgs e)
		{
			if(PurgeDoneEvent!=null)
				PurgeDoneEvent(this,e);
		}
        
        /// <summary>
        /// Process ink events for a single ink channel, based on the channel object data members
        /// </summary>
        /// <param name="headName">The reference ink head</param>
        public virtual void ProcessHeadEvents(string headName)
        {
            // HeadSearch returns -1 when no name matches, which the range check rejects.
            int headNumber = HeadSearch(headName);
            // A fill is active while StopFillTime lies in the future; each call then runs the
            // slot's pump for one second through the virtual Fill(int, int), so repeated calls
            // keep filling in one-second runs until the deadline passes.
            if (headNumber >= 0 && headNumber < this.HeadControl.GetLength(0) &&
                HeadControl[headNumber].StopFillTime > DateTime.Now)
            {
                this.Fill(headNumber, 1000);
            }

        }

        public void Fill(string headName, TimeSpan length)
        {
			int headNumber = HeadSearch (headName);
			// An unknown name gives -1 and the request is ignored without an error.
			if (headNumber >= 0 && headNumber < this.HeadControl.GetLength(0))
			{
                // Only sets a deadline; pumping happens later in ProcessHeadEvents. For example, a
                // 30 s length at 10:00:00 gives StopFillTime 10:00:30, and a length that passes
                // DateTime.MaxValue makes the addition throw ArgumentOutOfRangeException.
                this.HeadControl[headNumber].StopFillTime = DateTime.Now + length;
			}
                    
        }

        public void FillCancel(string headName)
        {
			int headNumber = HeadSearch (headName);
            if (headNumber >= 0 && headNumber < this.HeadControl.GetLength(0))
			{
                // MinValue is never later than Now, so the next ProcessHeadEvents sees no active
                // fill.
                this.HeadControl[headNumber].StopFillTime = DateTime.MinValue;
			}
        }

        public void FillCancelAll()
        {
            for (int iterHead = 0; iterHead < this.HeadControl.GetLength(0); iterHead++)
            {
                this.HeadControl[iterHead].StopFillTime = DateTime.MinValue;
            }
        }
        /// <summary>
        /// Empty in this class; IrisInkControlWhite overrides these white-ink hooks.
        /// </summary>
        public virtual void StartEmptyWhite()
        {
        }
        public virtual void CancelEmptyWhite()
        {
        }

        public void Recirculate(string headName, TimeSpan length)
        {
			int headNumber = HeadSearch (headName);
            if (headNumber >= 0 && headNumber < this.HeadControl.GetLength(0))
			{
                // Sets the recirculation deadline, which only the IrisInkControlWhite version of
                // ProcessHeadEvents reads.
                this.HeadControl[headNumber].StopRecirculationTime = DateTime.Now + length;
			}
        }

        public void RecirculateCancel(string headName)
        {
			int headNumber = HeadSearch (headName);
            if (headNumber >= 0 && headNumber < this.HeadControl.GetLength(0))
			{
                this.HeadControl[headNumber].StopRecirculationTime = DateTime.MinValue;
			}
        }

        public void RecirculateCancelAll()
        {
            for (int iterHead = 0; iterHead < this.HeadControl.GetLength(0); iterHead++)
            {
                this.HeadControl[iterHead].StopRecirculationTime = DateTime.MinValue;
            }
        }
        
        /// <summary>
        /// The purge hooks are empty here; IrisInkControlWhite sends the white purge to board 2 and
        /// the all and color purges to board 1.
        /// </summary>
        public virtual void PurgeWhite(TimeSpan length)
        {
        }
        public virtual void PurgeAll(TimeSpan length)
        {
        }
        public virtual void PurgeColor(TimeSpan length)
        {
        }
        
        
        /// <summary>
        /// Board-level hooks reached from ProcessHeadEvents; empty in this class.
        /// </summary>
        protected virtual void EmptyWhite(int milliseconds)
        {
        }
        protected virtual void GoIdle(int headNumber)
        {
        }
        protected virtual void GoIdle(string headName)
        {
        }
        protected virtual void Recirculate(int headNumber,int milliseconds)
        {
        }
        protected virtual void Recirculate (string headName, int milliseconds)
        {
        }
        /// <summary>
        /// Lets an override choose which board runs the slot's FillPumpNumber.
        /// </summary>
        protected virtual void Fill(T1000InkVacXpressBootloader pumpBoard,
            int headNumber, int milliseconds)
        {
			pumpBoard.RunPump( this.HeadControl[headNumber].FillPumpNumber, milliseconds );
        }
        protected virtual void Fill(int headNumber, int milliseconds)
        {
			// Always runs the pump on board 1.
			pumpController1.RunPump( this.HeadControl[headNumber].FillPumpNumber, milliseconds );
        }
        protected virtual void Fill (string headName, int milliseconds)
        {
			int headNumber = HeadSearch (headName);
            // There is no range check here, so the -1 for an unknown name makes HeadControl[-1]
            // throw IndexOutOfRangeException; FillDoneEvent is raised only after the pump call
            // returns.
            Fill(headNumber, milliseconds);
            FireFillDoneEvent(new InkRunDoneEventArgs());
        }

        /// <summary>
        /// Case-insensitive match on the slot name that returns the first match. When nothing
        /// matches it returns -1.
        /// </summary>
        protected int HeadSearch(string headName)
        {
            int headNumber=-1;
            for (int iterHead = 0; iterHead < this.HeadControl.GetLength(0); iterHead++)
            {
                // Both sides are lowered and compared ignoring case, so "BLACK" finds slot 2; a
                // null headName throws NullReferenceException at ToLower.
                if (string.Compare(this.HeadControl[iterHead].Name.ToLower(), headName.ToLower(), true) == 0)
                {
                    headNumber = iterHead;
                    break;
                }
            }
            return headNumber;
        }

        public void Purge(int milliseconds)
        {

            // Milliseconds become seconds for the board: 2500 gives 2.5.
            pumpController1.Purge(milliseconds / 1000.0);
			// Blocks the calling thread for 200 ms after the purge call returns.
			System.Threading.Thread.Sleep (200);

            return;
        }
		
		public void UpdateMeniscusVacuumSettings( double inchesOfWater,
			short vacuumRange, short vacuumFilter,
			double secondInches,
			short secondRange, short secondFilter )
		{
			// The first three values go to board 1 and the last three to board 2, in the same
			// order the constructor uses.
			this.pumpController1.UpdateVacuumSettings( inchesOfWater, vacuumRange, vacuumFilter );
			this.pumpController2.UpdateVacuumSettings( secondInches, secondRange, secondFilter );
		}

		public virtual double MeniscusPressure
		{
			// Reads board 1 only, and the setter uses the single-argument UpdateVacuumSettings,
			// leaving board 2 unchanged.
			get { return this.pumpController1.VacuumInInchesOfWater; }
			set { this.pumpController1.UpdateVacuumSettings( value ); }
		}

		public virtual bool ShutdownIsActive
		{
			// Reports board 1's shutdown flag only.
			get { return this.pumpController1.ShutdownIsActive; }
		}
	}
}
