/*
 * Turns the first two head slots into two white heads that fill through valves and pumps on board
 * 2, while the other four color slots keep filling from board 1. A FillValve of -1 marks a color
 * slot, and Fill, GoIdle and Recirculate branch on it. ProcessHeadEvents turns the deadlines held
 * in each slot into board commands in a fixed priority order. StartEmptyWhite and CancelEmptyWhite
 * open and close an empty deadline that covers both white heads at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaDex.Iris
{
	/// <summary>
	/// Extension of IrisInkControl for White ink control.
	/// It updates the head status and instructs
	/// the hardware to change its status.
	/// </summary>
	public class IrisInkControlWhite:IrisInkControl
	{
		protected bool emptying;
		protected bool cancelEmpty;

		// white ink pump and fill index
		protected int white1Pump=4; // gph9
        /// <summary>
        /// These equal the base light-magenta and light-cyan pump numbers, but white heads run them
        /// on board 2 while color slots use board 1.
        /// </summary>
        protected int white2Pump=5;	// gph10

		private static object fillLock =  new object( );

		public IrisInkControlWhite(double vacuumTargetInches, short vacuumErrorRange, short vacuumReadingFilter,
			double whiteVacuumTargetInches, short whiteVacuumErrorRange, short whiteVacuumReadingFilter):
			
			base(vacuumTargetInches, vacuumErrorRange, vacuumReadingFilter,
			whiteVacuumTargetInches, whiteVacuumErrorRange, whiteVacuumReadingFilter)
		{
			this.emptying=false;
			this.cancelEmpty=false;
			int iterHeads=0;
			// Slots 0 and 1 lose their light-cyan and light-magenta names, so HeadSearch no longer
			// finds those names here.
			this.HeadControl[iterHeads].Name="white1";
			this.HeadControl[iterHeads].Color=(int)Colors.White;
			this.HeadControl[iterHeads].FillPumpNumber=this.white1Pump;
			this.HeadControl[iterHeads].FillValve=6;
			// Both white heads share empty valve 8, so emptying or idling either one commands the
			// same valve.
			this.HeadControl[iterHeads].EmptyValve=8;
			iterHeads++;
			this.HeadControl[iterHeads].Name="white2";
			this.HeadControl[iterHeads].Color=(int)Colors.White;
			this.HeadControl[iterHeads].FillPumpNumber=this.white2Pump;
			this.HeadControl[iterHeads].FillValve=7;
			this.HeadControl[iterHeads].EmptyValve=8;
			// Slots 2-5 get -1 for both valves, which routes their fills to board 1 and makes
			// GoIdle and Recirculate skip them.
			for(iterHeads=2 ; iterHeads<6;iterHeads++)
			{
				this.HeadControl[iterHeads].FillValve=-1;
				this.HeadControl[iterHeads].EmptyValve=-1;
			}

		}

		//Ink control events processing
		public override void ProcessHeadEvents(string headName)
		{
			int headNumber = HeadSearch (headName);
			int fillTime;
			// One timestamp serves every comparison and the remaining-fill calculation, so they
			// agree within a call.
			DateTime saveTime = DateTime.Now;
			if (headNumber >= 0 && headNumber < this.HeadControl.GetLength(0))
			{
				// Priority is empty, then fill, then recirculation, then idle; while an empty is
				// requested, any fill deadline waits.
				if (this.HeadControl[headNumber].StopEmptyTime > saveTime)
				{
					// If we're off, turn the head on
					this.HeadControl[headNumber].IsIdle = false;
					// EmptyWhite(2000) empties both white heads, whichever one is being processed.
					this.EmptyWhite(2000);
				}
				else if (this.HeadControl[headNumber].StopFillTime > saveTime)
				{
					// If there is a fill in effect, keep the head on for the remaining fill time
					this.HeadControl[headNumber].IsIdle = false;
					// Covers the whole remaining time: a deadline of 10:00:05.250 seen at
					// 10:00:03.000 gives 2250 ms; more than int.MaxValue ms makes Convert.ToInt32
					// throw OverflowException.
					fillTime = Convert.ToInt32((this.HeadControl[headNumber].StopFillTime - saveTime).TotalMilliseconds);
					this.Fill(headNumber, fillTime);
				}
				else if (this.HeadControl[headNumber].StopRecirculationTime > saveTime)
				{
					// if there is a recirculation then do a recirculate for the next 1500 milliseconds
					this.HeadControl[headNumber].IsIdle = false;
					// Runs 1500 ms per call; for color slots the override sends nothing.
					this.Recirculate(headNumber, 1500);
				}
				else
					// If its past its cancel time, turn the head off.
					this.GoIdle(headNumber);
			}
		}

		public override void StartEmptyWhite()
		{
			int white1 = HeadSearch ("white1");
			int white2 = HeadSearch ("white2");
			// Both white slots must be found, or neither deadline changes.
			if (white1 >= 0 && white2 >= 0)
			{
				// MaxValue keeps the empty active until CancelEmptyWhite resets it to MinValue.
				this.HeadControl[white1].StopEmptyTime = DateTime.MaxValue;
				this.HeadControl[white2].StopEmptyTime= DateTime.MaxValue;
			}
		}
		public override void CancelEmptyWhite()
		{
			int white1 = HeadSearch ("white1");
			int white2 = HeadSearch ("white2");
			if (white1 >= 0 && white2 >= 0)
			{
				this.HeadControl[white1].StopEmptyTime = DateTime.MinValue;
				this.HeadControl[white2].StopEmptyTime = DateTime.MinValue;
			}
		}
		protected override void Fill(int headNumber, int milliseconds)
		{
            if (this.HeadControl[headNumber].FillValve >= 0)
            {
                // A white head has its fill valve driven on board 2 for the same duration before
                // its pump runs on board 2 through the base overload.
                this.pumpController2.RunPump(this.HeadControl[headNumber].FillValve, milliseconds);
                base.Fill(this.pumpController2, headNumber, milliseconds);
            }
            else
                base.Fill(this.pumpController1, headNumber, milliseconds);

        }
		/// <summary>
		/// Unlike the base overload, this raises no FillDoneEvent.
		/// </summary>
		protected override void Fill (string headName, int milliseconds)
		{
			int headNumber = HeadSearch (headName);
            this.Fill(headNumber, milliseconds);
		}

        protected override void GoIdle(int headNumber)
        {
            // IsIdle makes this act once per activity: ProcessHeadEvents clears it whenever work
            // is done, and only the first idle call afterwards sends the zero-duration commands to
            // the empty and fill valves.
            if (this.HeadControl[headNumber].FillValve >= 0 && !this.HeadControl[headNumber].IsIdle)
            {
                this.HeadControl[headNumber].IsIdle = true;
                this.pumpController2.RunPump(this.HeadControl[headNumber].EmptyValve, 0);
				this.pumpController2.RunPump(this.HeadControl[headNumber].FillValve, 0);
            }
        }
        protected override void GoIdle(string headName)
        {
			int headNumber = HeadSearch( headName );
            GoIdle(headNumber);
        }
        protected override void Recirculate(int headNumber, int milliseconds)
        {
            // Runs only the slot's pump on board 2, with no valve command.
            if (this.HeadControl[headNumber].FillValve >= 0)
            {
                this.pumpController2.RunPump(this.HeadControl[headNumber].FillPumpNumber, milliseconds);
            }
        }
		protected override void Recirculate (string headName, int milliseconds)
		{
			int headNumber = HeadSearch( headName );
            this.Recirculate(headNumber, milliseconds);
		}

		protected override void EmptyWhite(int milliseconds)
		{
            // Both white heads are emptied, through their valves and pumps on board 2.
            foreach (int white in new int[] { HeadSearch("white1"), HeadSearch("white2") })
			if( white >= 0 )
			{
				// Each white head found is handled in turn, so the shared empty valve 8 is
				// commanded twice per call.
				IrisHeadControlBlock whiteBlock = this.HeadControl[white];
				// Be sure the fill valve is closed
                this.pumpController2.RunPump(whiteBlock.FillValve, 0);
				// The empty valve gets 10 ms more than the pump: with 2000 it runs 2010 ms and the
				// pump 2000 ms.
				this.pumpController2.RunPump(whiteBlock.EmptyValve, milliseconds + 10);
                this.pumpController2.RunPump(whiteBlock.FillPumpNumber, milliseconds);
			}
		}

        public override void PurgeWhite(TimeSpan length)
        {
			// White purge uses board 2; the all and color purges below use board 1.
			this.pumpController2.PurgeWhite( length );
        }
        public override void PurgeAll(TimeSpan length)
        {
			this.pumpController1.PurgeAll( length );
        }
        public override void PurgeColor(TimeSpan length)
        {
			this.pumpController1.PurgeColor( length );
        }
	}
}
