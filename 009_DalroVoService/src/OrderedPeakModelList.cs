/*
 * Wraps a PeakModelList and keeps its models in strictly increasing m/z. Add rejects a model whose
 * MZ is not above the last one, or whose MZ or HigherMZ is NaN. AddRange goes through Add, while
 * the enumerable constructor and the protected merge helpers reach the inner list without these
 * checks.
 */
namespace DalroVoService
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using WcfRawDataReaderService;

	public class OrderedPeakModelList : IEnumerable<PeakModel>
	{
		private readonly PeakModelList list;

		public OrderedPeakModelList()
		{
			this.list = new PeakModelList();
		}

		public OrderedPeakModelList(int capacity)
		{
			this.list = new PeakModelList(capacity);
		}

		public OrderedPeakModelList(IEnumerable<PeakModel> models)
		{
			this.list = new PeakModelList(models);
		}

		public void AddRange(IEnumerable<PeakModel> models)
		{
			foreach (var peakModel in models)
			{
				this.Add(peakModel);
			}
		}

		public int Count
		{
			get { return this.list.Count; }
		}

		protected void MergeWithLast(PeakModel model)
		{
			this.list.MergeWithLast(model);
		}

		protected void MergeWith(int index, PeakModel model)
		{
			this.list.MergeWith(index, model);
		}

		public PeakModel this[int index]
		{
			get { return this.list[index]; }
		}

		public int IndexOf(PeakModel model)
		{
			return this.list.IndexOf(model);
		}

		public virtual void Add(PeakModel model)
		{
			if (this.Count > 0)
			{
				// A NaN MZ fails this comparison, so it gets past here and is caught by the NaN
				// check below.
				if (model.MZ <= this[this.Count - 1].MZ)
				{
					throw new MZOrderArgumentException("m/z must be greater than previous peak.");
				}
			}
			
			if (double.IsNaN(model.MZ) || double.IsNaN(model.HigherMZ))
			{
				throw new InvalidOperationException("Invalid peak model generated.");
			}

			this.list.Add(model);
		}

		public IEnumerator<PeakModel> GetEnumerator()
		{
			return this.list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.list.GetEnumerator();
		}

		public double TotalArea()
		{
			return this.list.TotalArea();
		}

		public void RemoveWidePeaks(double thresholdWidth)
		{
			// Walking backwards means each RemoveAt shifts only indices already visited.
			for (var i = this.list.Count - 1; i >= 0; i--)
			{
				if (this.list[i].Width > thresholdWidth)
				{
					this.list.RemoveAt(i);
				}
			}
		}

		public void RemoveAt(int index)
		{
			this.list.RemoveAt(index);
		}

		public void RemoveIsolatedPeaks(double thresholdDistance)
		{
			if (this.list.Count < 2)
			{
				this.list.Clear();
				return;
			}

			var thresholdIndex = 0;
			// Drops leading peaks before the first pair whose gap is not above the threshold: with
			// MZ 100, 200, 200.5 and threshold 1, only 100 goes. With no such pair the list is
			// emptied.
			while ((this.list[thresholdIndex + 1].MZ - this.list[thresholdIndex].MZ) > thresholdDistance)
			{
				if (thresholdIndex == (this.list.Count - 2))
				{
					this.list.RemoveRange(0, this.list.Count);
					return;
				}

				thresholdIndex++;
			}

			this.list.RemoveRange(0, thresholdIndex);

			thresholdIndex = this.list.Count - 1;
			// That pair stops this trailing-peak loop by index 1 at the latest.
			while ((this.list[thresholdIndex].MZ - this.list[thresholdIndex - 1].MZ) > thresholdDistance)
			{
				this.list.RemoveAt(thresholdIndex);
				thresholdIndex--;
			}

			thresholdIndex = this.list.Count - 2;
			// An interior peak stays if it is close to either neighbour; a close previous
			// neighbour stays too, so the index skips past it.
			while (thresholdIndex > 0)
			{
				if ((this.list[thresholdIndex].MZ - this.list[thresholdIndex - 1].MZ) < thresholdDistance)
				{
					thresholdIndex -= 2;
				}
				else if ((this.list[thresholdIndex + 1].MZ - this.list[thresholdIndex].MZ) < thresholdDistance)
				{
					thresholdIndex--;
				}
				else
				{
					this.list.RemoveAt(thresholdIndex);
				}
			}
		}

		public int FindIndexByMz(double searchMZ)
		{
			return this.list.FindIndexByMz(searchMZ);
		}
	}
}
