namespace DorraVex.Core.Process
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using DorraVex.Common;

    #endregion

    /// <summary>
	/// Элемент параллельного шлюза.
	/// </summary>
	/// <remarks>Класс предназначен для реализации параллельного шлюза. Параллельный шлюз обеспечивает
	/// синхронизацию входящих потоков процесса. При переходе от предыдущего элемента по
	/// потоку процесса, шлюз ожидает завершения всех предыдущих элементов процесса
	/// и при выполнении всех предыдущих элементов переходит к следующему потоку выполнения процесса.
	/// </remarks>
	public class ProcessParallelGateway : ProcessActivity
	{

        #region Constants: Private

        /// <summary>
        /// Short keys under which the branch names and the token map are saved with the element's
        /// properties; changing them stops previously saved data from loading.
        /// </summary>
        private const string IncomingBranchNamesPropetyName = "HI1";

        private const string IncomingTokensPropetyName = "HI2";

        #endregion

		#region Fields: Private

        private Collection<string> _incomingBranchNames;

		private Dictionary<string, bool> _incomingTokens;

        #endregion

        #region Constructors: Public

        public ProcessParallelGateway(UserConnection userConnection) : base(userConnection)
		{
		}

        #endregion

        #region Properties: Public

        /// <summary>
        /// Возвращает или устанавливает коллекцию имен предыдущих для текущего шлюза ветвей.
        /// </summary>
        public Collection<string> IncomingBranchNames
        {
            get
            {
                return _incomingBranchNames ?? (_incomingBranchNames = new Collection<string>());
            }
            set
            {
                _incomingBranchNames = value;
            }
        }

		/// <summary>
		/// Возвращает или устанавливает  списка входящих меток.
		/// </summary>
		public Dictionary<string, bool> IncomingTokens
		{
			get
			{
				return _incomingTokens ?? (_incomingTokens = new Dictionary<string, bool>());
			}
			set
			{
				_incomingTokens = value;
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Called once per stored property; only the two gateway keys are handled here, and every
		/// other name is left to the base class.
		/// </summary>
		protected override void ApplyPropertiesDataValues(DataReader reader)
		{
			base.ApplyPropertiesDataValues(reader);
			switch (reader.CurrentName)
			{
				case IncomingBranchNamesPropetyName:
					IncomingBranchNames = ReadSerializableObjectValue<Collection<string>>(reader);
					break;
				case IncomingTokensPropetyName:
					IncomingTokens = ReadSerializableObjectValue<Dictionary<string, bool>>(reader);
					break;
			}
		}

		/// <summary>
		/// Each arrival marks the branch it came from as done; the gateway completes only when
		/// every token in the map is true.
		/// </summary>
		protected override bool InternalExecute(ProcessExecutingContext context)
		{
			ProcessQueueElement queueElement = context.QueueElement;
			// With no queue element, or no previous element name, the gateway passes through
			// without waiting.
			if (queueElement != null) 
			{
				string previousElementName = queueElement.PreviousElementName;
				if (previousElementName.IsNotNullOrEmpty()) 
				{
					// A branch name that is not yet in the map is added as done, so it can never
					// hold the gateway back.
					IncomingTokens[previousElementName] = true;
					foreach (bool isTokenDone in IncomingTokens.Values) 
					{
						if (!isTokenDone) 
						{
							return false;
						}
					}
				}
			}
			return true;
		}

        /// <summary>
        /// Until the gateway is done, it remains the executing item itself.
        /// </summary>
        internal override ProcessFlowElement GetExecutingItem()
        {
            if (Status != ProcessStatus.Done)
            {
                return this;
            }

            return base.GetExecutingItem();
        }

		public override void WritePropertiesData(DataWriter writer, bool shouldWriteElements) 
		{
			base.WritePropertiesData(writer, shouldWriteElements);
			writer.WriteSerializableObjectValue(IncomingBranchNamesPropetyName, IncomingBranchNames);
			writer.WriteSerializableObjectValue(IncomingTokensPropetyName, IncomingTokens);
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// The clone keeps the same token names, but all of them are reset to false so it waits on
		/// every branch again. Example: {A: true, B: false} becomes {A: false, B: false}.
		/// </summary>
		public override object CloneShallow()
		{
			ProcessParallelGateway clone = (ProcessParallelGateway)base.CloneShallow();
            
            clone.IncomingTokens = new Dictionary<string, bool>(IncomingTokens.Count);
            foreach (string tokenName in IncomingTokens.Keys) 
            {
                clone.IncomingTokens[tokenName] = false;
            }
			return clone;
		}

		/// <summary>
		///  Метод проверяет, что все элементы, из которых поступил поток выполнения процесса, выполнены
		/// </summary>
		/// <returns>True - на текущий момент все предыдущие элементы потока выполнился, False - присутствует хотя бы один
		/// невыполнившийся предыдущий элемент потока </returns>
		public bool IsAllPreviousFlowElementsExecuted()
		{
			// Names that no flow element matches are skipped and do not count as unfinished.
			foreach (string flowElementName in PreviousFlowElements)
			{
				ProcessFlowElement flowElement = Owner.FindFlowElementByName(flowElementName);
				if (flowElement != null && !flowElement.ExecutionResult) 
				{
					return false;
				}
			}
			return true;
		}
    #endregion
	}
}
