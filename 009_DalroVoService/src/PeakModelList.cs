/*
 * Wraps a List<PeakModel> with no ordering rules of its own and adds peak-specific helpers.
 * TotalArea sums every model's Area, and FindIndexByMz returns the first model whose CoversMass
 * accepts the mass. MergeWith replaces a model with PeakModel.Merge of it and a new one.
 */
namespace DalroVoService
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using WcfRawDataReaderService;

	public class PeakModelList : IEnumerable<PeakModel>
	{
		private readonly List<PeakModel> models;

		public PeakModelList()
		{
			this.models = new List<PeakModel>();
		}

		public PeakModelList(int capacity)
		{
			this.models = new List<PeakModel>(capacity);
		}

		public PeakModelList(IEnumerable<PeakModel> models)
		{
			this.models = new List<PeakModel>(models);
		}

		public int Count
		{
			get { return this.models.Count; }
		}

		public PeakModel this[int index]
		{
			get { return this.models[index]; }
		}

		public void AddRange(IEnumerable<PeakModel> modelList)
		{
			foreach (var peakModel in modelList)
			{
				// Goes through Add, so a subclass override of Add also applies to ranges;
				// InsertRange does not.
				this.Add(peakModel);
			}
		}

		public void InsertRange(int index, IEnumerable<PeakModel> peakModelCollection)
		{
			this.models.InsertRange(index, peakModelCollection);
		}

		public void RemoveRange(int index, int count)
		{
			this.models.RemoveRange(index, count);
		}

		public void RemoveAt(int index)
		{
			this.models.RemoveAt(index);
		}

		public void Sort(IComparer<PeakModel> comparison)
		{
			this.models.Sort(comparison);
		}
		
		public int IndexOf(PeakModel peakModel)
		{
			return this.models.IndexOf(peakModel);
		}

		public virtual void Add(PeakModel model)
		{
			this.models.Add(model);
		}

		public void Clear()
		{
			this.models.Clear();
		}

		public IEnumerator<PeakModel> GetEnumerator()
		{
			return this.models.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.models.GetEnumerator();
		}

		public double TotalArea()
		{
			var total = 0.0;
			foreach (var model in this.models)
			{
				total += model.Area;
			}

			return total;
		}

		public int FindIndexByMz(double searchMZ)
		{
			// Returns -1 when no model covers the mass; if ranges overlap, the first match wins.
			return this.models.FindIndex(peakModel => peakModel.CoversMass(searchMZ));
		}

		public void MergeWithLast(PeakModel model)
		{
			// Needs at least one model; on an empty list the index -1 is out of range.
			this.MergeWith(this.models.Count - 1, model);
		}

		public void MergeWith(int index, PeakModel model)
		{
			this.models[index] = PeakModel.Merge(this.models[index], model);
		}
	}
}
