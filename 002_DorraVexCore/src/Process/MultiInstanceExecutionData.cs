/*
 * Tracks the progress of a multi-instance element across iterations: total and current iteration
 * numbers, completed and failed counts, and whether all iterations have started. It stores these
 * as five short-keyed values through the FlowSchemaItem write and read hooks. Clone gives a
 * separate copy of the counters that can change without affecting the source.
 */
namespace DorraVex.Core.Process
{
	using DorraVex.Common;

	internal class MultiInstanceExecutionData : FlowSchemaItem
	{
		#region Constructors: Private

		/// <summary>
		/// Assigns only the five progress values; none of the FlowSchemaItem base members are set
		/// here.
		/// </summary>
		private MultiInstanceExecutionData(MultiInstanceExecutionData source)
		{
			TotalNumberOfIterations = source.TotalNumberOfIterations;
			CurrentIterationNumber = source.CurrentIterationNumber;
			CompletedIterationsCount = source.CompletedIterationsCount;
			FailedIterationsCount = source.FailedIterationsCount;
			AllIterationsStarted = source.AllIterationsStarted;
		}

		#endregion

		#region Constructors: Public

		public MultiInstanceExecutionData()
		{
		}

		#endregion

		#region Methods: Protected

		protected override void WriteProperties(DataWriter dataWriter)
		{
			// Each value is written together with a default: -1 for the two iteration numbers, 0
			// for the counts and false for the flag. These defaults match the property
			// initializers, so writer and property defaults agree.
			dataWriter.WriteValue(TotalNumberOfIterationsPropertyName, TotalNumberOfIterations, -1);
			dataWriter.WriteValue(CurrentIterationNumberPropertyName, CurrentIterationNumber, -1);
			dataWriter.WriteValue(CompletedIterationsCountPropertyName, CompletedIterationsCount, 0);
			dataWriter.WriteValue(FailedIterationsCountPropertyName, FailedIterationsCount, 0);
			dataWriter.WriteValue(AllIterationsStartedPropertyName, AllIterationsStarted, false);
		}

		protected override void ReadProperties(DataReader dataReader)
		{
			// Chooses the property by CurrentName; names that are not listed fall through and
			// change nothing, leaving the initial value in place.
			switch (dataReader.CurrentName)
			{
				case TotalNumberOfIterationsPropertyName:
					TotalNumberOfIterations = dataReader.GetIntValue();
					break;
				case CurrentIterationNumberPropertyName:
					CurrentIterationNumber = dataReader.GetIntValue();
					break;
				case CompletedIterationsCountPropertyName:
					CompletedIterationsCount = dataReader.GetIntValue();
					break;
				case FailedIterationsCountPropertyName:
					FailedIterationsCount = dataReader.GetIntValue();
					break;
				case AllIterationsStartedPropertyName:
					AllIterationsStarted = dataReader.GetBoolValue();
					break;
			}
		}

		#endregion

		#region Properties: Public

		public int TotalNumberOfIterations { get; set; } = -1;

		public int CurrentIterationNumber { get; set; } = -1;

		public int CompletedIterationsCount { get; set; }

		public int FailedIterationsCount { get; set; }

		public bool AllIterationsStarted { get; set; }

		#endregion

		#region Fields: Private

		/// <summary>
		/// Reading matches these exact strings, so changing a key makes stored data of that key go
		/// unread.
		/// </summary>
		private const string TotalNumberOfIterationsPropertyName = "TNI";
		private const string CurrentIterationNumberPropertyName = "CIN";
		private const string CompletedIterationsCountPropertyName = "CIC";
		private const string FailedIterationsCountPropertyName = "FIC";
		private const string AllIterationsStartedPropertyName = "AIS";

		#endregion

		#region Methods: Public
		
		public MultiInstanceExecutionData Clone()
		{
			return new MultiInstanceExecutionData(this);
		}

		#endregion
	}
}
