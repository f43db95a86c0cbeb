/*
 * Builds a graph over measured fragment masses in which each edge is an amino acid (or glycan)
 * mass difference, so that chains of edges spell out peptide sequences. The constructors
 * precompute mass-sorted delta lists: single residues, multi-residue combinations, N- and
 * C-terminal residues, and glycan deltas in the glyco variant. Search sorts the data, and
 * SearchMassSorted loads it into a Graph, adds ghost start and end nodes at the peptide termini,
 * links node pairs whose difference matches a delta within the ppm tolerance, and then prunes
 * terminal edges away from chain ends. Every lookup relies on graph.Nodes staying in ascending
 * MassCal order, which InsertNode preserves. DumpGraph walks the result recursively and writes the
 * chains it finds as CSV lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using Talrelor.Utilities;

namespace Talrelor.IADBs
{
	/// <summary>
	/// Holds the precomputed delta lists and the ppm tolerance. A single instance can run Search on
	/// many spectra, although each search adds ghost nodes only to its own graph.
	/// </summary>
	class DeltaMassSearch
	{
		/// <summary>
		/// Selects which kind of delta list AminoAcidDeltaMasses builds.
		/// </summary>
		enum AAType
		{
			NTERM,
			CTERM,
			SIDECHAIN
		}

		#region members

		/// <summary>
		/// Monoisotopic masses, in daltons, of a hydrogen atom, a proton and water. They shift
		/// terminal residue masses to charged-fragment values and turn the precursor mass into the
		/// B-ion end mass.
		/// </summary>
		private const double HydrogenMass = 1.0078250321;
		private const double ProtonMass = 1.007276466;
		private const double WaterMass = 18.0105646863;

		/// <summary>
		/// Indices passed to ModificationDescription.GetMod. The list may be null, in which case no
		/// modified deltas are added.
		/// </summary>
		private List<int> _variableMods;
		/// <summary>
		/// Tolerance in parts per million, applied relative to each searched mass. For example, 10
		/// ppm at 1000 gives a window of ±0.01.
		/// </summary>
		private float _ppm;
		private AminoAcidDB _aaDB;
		private bool _isGlyco;
		/// <summary>
		/// Single-residue side-chain deltas, sorted by mass. They are used for the main edge search
		/// and for the two-residue steps at the termini.
		/// </summary>
		private List<DeltaMass> _searchDeltaAA = new List<DeltaMass>();
		/// <summary>
		/// Combined deltas of 2 to maxMultiAALen residues, tried only when single and two-residue
		/// terminal steps find nothing.
		/// </summary>
		private List<DeltaMass> _searchMultiDeltaAA = new List<DeltaMass>();
		private List<DeltaMass> _searchNTermMasses = new List<DeltaMass>();
		private List<DeltaMass> _searchCTermMasses = new List<DeltaMass>();
		/// <summary>
		/// Filled only by the glyco constructor. When it is used, it replaces _searchDeltaAA in the
		/// edge search.
		/// </summary>
		private List<DeltaMass> _searchDeltaGlyco = new List<DeltaMass>();

		/// <summary>
		/// Orders deltas by ascending mass and treats equal masses as ties, so every delta list is
		/// sorted by this comparer after it is filled.
		/// </summary>
		private IComparer <DeltaMass> _compareDeltaMass = new Talrelor.Utilities.ListHelper.Comparison2Comparer<DeltaMass>(delegate(DeltaMass x, DeltaMass y)
		{
			if (x.mass < y.mass)
				return -1;
			else if (x.mass > y.mass)
				return 1;
			else
				return 0;
		});

		#endregion //members

		#region methods

		/// <summary>
		/// Builds the amino acid delta lists in a fixed order. _searchDeltaAA must be filled before
		/// CreateMultiDeltaMasses enumerates it, and each list is sorted before use.
		/// </summary>
		public DeltaMassSearch(float ppm, AminoAcidDB aaDB, int maxMultiAALen, List<int> variableMods)
		{
			_aaDB = aaDB;
			_ppm = ppm;
			_variableMods = variableMods;

			_searchDeltaAA.AddRange(AminoAcidDeltaMasses(AAType.SIDECHAIN));
			_searchDeltaAA.Sort(_compareDeltaMass);
			// AddRange runs the lazy generator to completion at this point. A maxMultiAALen below
			// 2 leaves this list empty.
			_searchMultiDeltaAA.AddRange(CreateMultiDeltaMasses(_searchDeltaAA, maxMultiAALen));
			_searchMultiDeltaAA.Sort(_compareDeltaMass);
			_searchNTermMasses.AddRange(AminoAcidDeltaMasses(AAType.NTERM));
			_searchNTermMasses.Sort(_compareDeltaMass);
			_searchCTermMasses.AddRange(AminoAcidDeltaMasses(AAType.CTERM));
			_searchCTermMasses.Sort(_compareDeltaMass);
		}

		/// <summary>
		/// Runs the amino acid setup first, then adds glycan deltas. Setting _isGlyco makes
		/// SearchMassSorted use the glycan deltas and skip terminal marking.
		/// </summary>
		public DeltaMassSearch(float ppm, AminoAcidDB aaDB, GlycoDB glycoDB, int maxMultiAALen, List<int> variableMods)
			: this(ppm, aaDB, maxMultiAALen, variableMods)
		{
			// DB specific
			_searchDeltaGlyco.AddRange(glycoDB.DeltaMasses());
			_searchDeltaGlyco.Sort(_compareDeltaMass);
			_isGlyco = true;
		}

		/// <summary>
		/// Creates a list of the unique amino acid delta masses
		/// </summary>
		private List<DeltaMass> AminoAcidDeltaMasses(AAType type)
		{
			// Each residue entry carries its shortSymbol as rep. Modified entries also carry
			// iVarMod, which DumpEdge later shows as "^".
			List<DeltaMass> ret = new List<DeltaMass>();

			// The C-terminal list contains only the K and R entries. No variable-mod deltas are
			// added to it.
			if (type == AAType.CTERM)
			{
				AminoAcidDB.AminoAcid aa;
				// For the N-term fragments with C-term tryptici, go down to K and R only.
				aa = _aaDB['K'];
				ret.Add(new DeltaMass()
				{
					mass = aa.rMonoMW + aa.CTermMass - HydrogenMass + ProtonMass,
					rep = aa.shortSymbol.ToString(),
					isCTerm = true
				});
				aa = _aaDB['R'];
				ret.Add(new DeltaMass()
				{
					mass = aa.rMonoMW + aa.CTermMass - HydrogenMass + ProtonMass,
					rep = aa.shortSymbol.ToString(),
					isCTerm = true
				});
			}
			else
			{
				// For server quant, need to include handling of terminal amino acid residues.
				// These terminii are in the specDB. Handle them here.
				foreach (AminoAcidDB.AminoAcid aa in _aaDB.AminoAcidsInDB())
				{
					switch (type)
					{
						case AAType.SIDECHAIN:
							ret.Add(new DeltaMass()
							{
								mass = aa.rMonoMW,
								rep = aa.shortSymbol.ToString()
							});
							break;
						case AAType.NTERM:
							ret.Add(new DeltaMass()
							{
								mass = aa.rMonoMW + aa.NTermMass - HydrogenMass + ProtonMass,
								rep = aa.shortSymbol.ToString(),
								isNTerm = true
							});
							break;
						case AAType.CTERM:
							ret.Add(new DeltaMass()
							{
								mass = aa.rMonoMW + aa.CTermMass + HydrogenMass + ProtonMass,
								rep = aa.shortSymbol.ToString(),
								isCTerm = true
							});
							break;
					}
				}

				// Each variable modification adds entries on top of the unmodified ones. The
				// modification's MassDifference is added to the same base formula that the
				// requested list type uses.
				if (_variableMods != null)
				{
					foreach (int iMod in _variableMods)
					{
						ModificationDescription mod = ModificationDescription.GetMod(iMod);
						if (mod.Type == ModificationDescription.ModPositionType.C_TERM
							|| mod.Type == ModificationDescription.ModPositionType.PROTEIN_CTERM)
						{
							// Terminal modifications are skipped for every list type other than
							// the one they belong to.
							if (type != AAType.CTERM) // no changes to nterm fragments 
								continue;
							// AppliesToAll adds one modified entry per residue in the database.
							// Otherwise, entries are added only for the residues listed in
							// AacidsAppliesTo, each looked up by symbol.
							if (mod.AppliesToAll)
							{
								foreach (AminoAcidDB.AminoAcid aa in _aaDB.AminoAcidsInDB())
								{
									ret.Add(new DeltaMass()
									{
										iVarMod = iMod,
										mass = aa.rMonoMW + aa.CTermMass + HydrogenMass + ProtonMass + mod.MassDifference,
										rep = aa.shortSymbol.ToString(),
										isCTerm = true
									});
								}
							}
							else
							{
								foreach (char c in mod.AacidsAppliesTo)
								{
									AminoAcidDB.AminoAcid aa = _aaDB[c];
									ret.Add(new DeltaMass()
									{
										iVarMod = iMod,
										mass = aa.rMonoMW + aa.CTermMass + HydrogenMass + ProtonMass + mod.MassDifference,
										rep = aa.shortSymbol.ToString(),
										isCTerm = true
									});
								}
							}
						}
						else
							if (mod.Type == ModificationDescription.ModPositionType.N_TERM
								|| mod.Type == ModificationDescription.ModPositionType.PROTEIN_NTERM)
							{ // no changes to cterm fragments
								// The N-terminal mirror of the C-terminal branch above. It uses
								// NTermMass - HydrogenMass + ProtonMass plus the modification's
								// mass difference.
								if (type != AAType.NTERM)
									continue;
								if (mod.AppliesToAll)
								{
									foreach (AminoAcidDB.AminoAcid aa in _aaDB.AminoAcidsInDB())
									{
										ret.Add(new DeltaMass()
										{
											iVarMod = iMod,
											mass = aa.rMonoMW + aa.NTermMass - HydrogenMass + ProtonMass + mod.MassDifference,
											rep = aa.shortSymbol.ToString(),
											isNTerm = true
										});
									}
								}
								else
								{
									foreach (char c in mod.AacidsAppliesTo)
									{
										AminoAcidDB.AminoAcid aa = _aaDB[c];
										ret.Add(new DeltaMass()
										{
											iVarMod = iMod,
											mass = aa.rMonoMW + aa.NTermMass - HydrogenMass + ProtonMass + mod.MassDifference,
											rep = aa.shortSymbol.ToString(),
											isNTerm = true
										});
									}
								}
							}
							else
							{
								// do for all
								if (mod.AppliesToAll)
								{
									// A position-free modification produces modified entries for
									// both the side-chain and the N-terminal lists. The continue
									// skips the per-residue loop below.
									foreach (AminoAcidDB.AminoAcid aa in _aaDB.AminoAcidsInDB())
									{
										switch (type)
										{
											case AAType.SIDECHAIN:
												ret.Add(new DeltaMass()
												{
													iVarMod = iMod,
													mass = aa.rMonoMW + mod.MassDifference,
													rep = aa.shortSymbol.ToString()
												});
												break;
											case AAType.NTERM:
												ret.Add(new DeltaMass()
												{
													iVarMod = iMod,
													mass = aa.rMonoMW + aa.NTermMass - HydrogenMass + ProtonMass + mod.MassDifference,
													rep = aa.shortSymbol.ToString(),
													isNTerm = true
												});
												break;
											case AAType.CTERM:
												ret.Add(new DeltaMass()
												{
													iVarMod = iMod,
													mass = aa.rMonoMW + aa.CTermMass + HydrogenMass + ProtonMass + mod.MassDifference,
													rep = aa.shortSymbol.ToString(),
													isCTerm = true
												});
												break;
										}
									}
									continue;
								}
								// do for particular residues
								foreach (char c in mod.AacidsAppliesTo)
								{
									AminoAcidDB.AminoAcid aa = _aaDB[c];
									switch (type)
									{
										case AAType.SIDECHAIN:
											ret.Add(new DeltaMass()
											{
												iVarMod = iMod,
												mass = aa.rMonoMW + mod.MassDifference,
												rep = aa.shortSymbol.ToString()
											});
											break;
										case AAType.NTERM:
											ret.Add(new DeltaMass()
											{
												iVarMod = iMod,
												mass = aa.rMonoMW + aa.NTermMass - HydrogenMass + ProtonMass + mod.MassDifference,
												rep = aa.shortSymbol.ToString(),
												isNTerm = true
											});
											break;
										case AAType.CTERM:
											ret.Add(new DeltaMass()
											{
												iVarMod = iMod,
												mass = aa.rMonoMW + aa.CTermMass + HydrogenMass + ProtonMass + mod.MassDifference,
												rep = aa.shortSymbol.ToString(),
												isCTerm = true
											});
											break;
									}
								}
							}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Yields every ordered combination of 2 to maxLen single deltas. With 20 residues and
		/// maxLen 3, it yields 400 pairs and then 8000 triples. Only the intermediate lengths are
		/// stored in curList for extension, so the last length is yielded without being kept.
		/// </summary>
		private IEnumerable<DeltaMass> CreateMultiDeltaMasses(List<DeltaMass> singleAADeltaMass, int maxLen)
		{
			// for multiple amino acid combinations, we need recursion
			{ /* setup the generator */
				DeltaMass curDeltaMass;
				if (maxLen >= 2)
				{
					int count = singleAADeltaMass.Count;
					// Sizes the working list for the largest combination length, count to the
					// power of maxLen. This grows quickly with maxLen.
					int countAll = (int)Math.Pow(count, maxLen);
					var curList = new List<DeltaMass>(countAll);
					curList.AddRange(singleAADeltaMass);

					for (int iLen = 1; iLen < maxLen; iLen++)
					{
						// The combinations of the previous length become the tails that each
						// single residue is prepended to in this pass.
						var extendList = new List<DeltaMass>(curList);
						curList.Clear();
						foreach (DeltaMass curAA in singleAADeltaMass)
						{
							foreach (DeltaMass extendAA in extendList)
							{
								// rep is built as a bracketed run of symbols. For example, A
								// prepended to [BC] gives "[ABC]", because a multi-residue tail
								// contributes its sub-deltas' reps rather than its own bracketed
								// rep.
								string mix = string.Format("[{0}", curAA.rep);
								if (extendAA.subDeltas != null)
								{
									foreach (DeltaMass d in extendAA.subDeltas)
									{
										mix += d.rep;
									}
								}
								else
								{
									mix += extendAA.rep;
								}
								mix += "]";
								// mass is the sum of the parts. subDeltas is kept flat (head
								// residue first, then the tail's residues), so it always lists
								// single residues.
								curDeltaMass = new DeltaMass
								{
									mass = curAA.mass + extendAA.mass,
									rep = mix,
									subDeltas = new List<DeltaMass> { curAA },
									isMultiAA = true,
									isOrdered = false
								};
								if (extendAA.subDeltas != null)
								{
									curDeltaMass.subDeltas.AddRange(extendAA.subDeltas);
								}
								else
								{
									curDeltaMass.subDeltas.Add(extendAA);
								}
								yield return curDeltaMass;
								// Combinations of the final length are not extended further, so
								// they are not stored.
								if (iLen < maxLen - 1)
									curList.Add(curDeltaMass);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Yields at most one node: the first one at or above the lower bound of the ppm window,
		/// provided it is not above the upper bound. Other nodes within the same window are not
		/// returned.
		/// </summary>
		private IEnumerable<Node<AmrtData, DeltaMass>> FindNodes(Graph<AmrtData, DeltaMass> graph, double mass)
		{
			{ // setup the generator
				List<Node<AmrtData, DeltaMass>> nodes = graph.Nodes;
				double delta = mass * _ppm / 1e6;
				double lower = mass - delta;
				double upper = mass + delta;
				// Returns the index of the first node whose mass is at least lower. It returns
				// nodes.Count when every node is lighter, which the check below handles.
				int i = BinarySearchMass(nodes, 0, nodes.Count, lower);

				if (i < nodes.Count)
				{
					Node<AmrtData, DeltaMass> node = nodes[i];
					if (node.Data.MassCal <= upper)
					{
						yield return node;
					}
				}
			}
		}

		/// <summary>
		/// Marks the measured node matching the end mass as a chain end (IsMax) and records the end
		/// type on it. endType.bFound tells MarkTermEnd whether ghost ends are needed.
		/// </summary>
		private bool FindEndNodes(Graph<AmrtData, DeltaMass> graph, List<Node<AmrtData, DeltaMass>> endNodes, EndType endType)
		{
			bool bRet = false;
			foreach (Node<AmrtData, DeltaMass> node in FindNodes(graph, endType.mass))
			{
				bRet = true;
				// We may find multiple (in the tolerance)
				// we can sort them 
				node.IsMax = true;
				node.Type = endType.type;
				node.endType = endType;
				endNodes.Add(node);
				node.LossType = endType.lossType;
				endType.bFound = true;
			}
			return bRet;
		}

		/// <summary>
		/// Links chain ends to the node one terminal step before them. It first tries a single
		/// terminal delta, then one residue plus a terminal delta, then a multi-residue combination
		/// plus a terminal delta. When no measured node sits at the end mass, it creates ghost end
		/// and predecessor nodes instead.
		/// </summary>
		private void MarkTermEnd(Graph<AmrtData, DeltaMass> graph, double maxEndMass, Fragment.Type type, List<DeltaMass> termDeltas)
		{
			// A single end type with no neutral loss is searched. The list structure lets each end
			// type carry its own bFound flag.
			List<EndType> endTypes = new List<EndType>();
			endTypes.Add(new EndType {
				mass = maxEndMass, type = type, lossType = Neutral.LossType.None
			});
			// home in on the complete peptide mass
			List<Node<AmrtData, DeltaMass>> endNodes = new List<Node<AmrtData, DeltaMass>>();
			foreach (EndType endType in endTypes)
			{
				FindEndNodes(graph, endNodes, endType);
			}
			foreach (Node<AmrtData, DeltaMass> endNode in endNodes)
			{
				bool bFound = false;
				// modest extension
				// Fragment = One more AA 
				foreach (DeltaMass cterm in termDeltas)
				{
					foreach (Node<AmrtData, DeltaMass> node in FindNodes(graph, endNode.Data.MassCal - cterm.mass))
					{
						graph.AddEdge(node, endNode, cterm); // detla changes (to next)
						bFound = true;
					}
				}
				// Fragment = Two more AA
				if (!bFound)
				{
					foreach (DeltaMass cterm in termDeltas)
					{
						foreach (DeltaMass aa in _searchDeltaAA)
						{
							double prev = endNode.Data.MassCal - cterm.mass - aa.mass;
							string rep = aa.rep + cterm.rep;
							foreach (Node<AmrtData, DeltaMass> node in FindNodes(graph, prev))
							{
								graph.AddEdge(node, endNode,
										new DeltaMass()
										{
											mass = prev,
											rep = rep,
											isMultiAA = true,
											isNTerm = true,
											subDeltas = new List<DeltaMass> { aa, cterm }
										});
								bFound = true;
							}
						}
					}
				}

				// Fragment = More than two more AA
				if (!bFound)
				{
					foreach (DeltaMass cterm in termDeltas)
					{
						foreach (DeltaMass multi in _searchMultiDeltaAA)
						{
							double prev = endNode.Data.MassCal - cterm.mass - multi.mass;
							// Skips combinations heavier than the end mass minus the terminal
							// delta, since no node can sit at a non-positive mass.
							if (prev > 0)
							{
								string rep = multi.rep + cterm.rep;
								foreach (Node<AmrtData, DeltaMass> node in FindNodes(graph, prev))
								{
									DeltaMass changedMass = new DeltaMass()
									{
										mass = prev,
										rep = rep,
										isMultiAA = true,
										isNTerm = true,
										isOrdered = false,
										subDeltas = new List<DeltaMass>(multi.subDeltas) { cterm }
									};
									graph.AddEdge(node, endNode, changedMass);
									bFound = true;
								}
							}
						}
					}
				}
			}
			// Clears the list, since endNodes is local and is not used after this point.
			endNodes.Clear();

			// any ends we didn't find get some ghosts
			foreach (EndType endType in endTypes)
			{
				if (endType.bFound)
					continue;

				// modest extension
				// Fragment = One more AA 
				foreach (DeltaMass cterm in termDeltas)
				{
					// In the one-step ghost case, break leaves only the node loop. Each remaining
					// terminal delta that has a measured predecessor still adds its own ghost end
					// and sibling pair.
					double prev = endType.mass - cterm.mass;
					foreach (Node<AmrtData, DeltaMass> node in FindNodes(graph, prev))
					{
						// Create the new EndNode - interior
						Node<AmrtData, DeltaMass> endNode = new Node<AmrtData, DeltaMass>(
							new AmrtData { MassCal = endType.mass }
							)
							{
								IsMax = true,
								Type = endType.type,
								LossType = endType.lossType,
								IsGhost = true
							};
						// Ghost nodes are inserted into the sorted node list, so the edge pass in
						// SearchMassSorted can connect them to measured nodes. That pass also
						// skips the intensity ratio test for ghost nodes.
						InsertNode(graph, endNode);
						// Create the new Sibling Node - exterior
						Node<AmrtData, DeltaMass> sibNode = new Node<AmrtData, DeltaMass>(
							new AmrtData { MassCal = prev }
							)
							{
								Type = endType.type,
								LossType = endType.lossType,
								IsGhost = true
							};
						InsertNode(graph, sibNode);
						endType.bFound = true;
						graph.AddEdge(sibNode, endNode, cterm); // delta changes (to next)
						break;
					}
				}

				if (!endType.bFound)
				{
					// Fragment = Two more AA
					foreach (DeltaMass cterm in termDeltas)
					{
						foreach (DeltaMass aa in _searchDeltaAA)
						{
							double prev = endType.mass - cterm.mass - aa.mass;
							foreach (Node<AmrtData, DeltaMass> node in FindNodes(graph, prev))
							{
								// Create the new EndNode - interior
								Node<AmrtData, DeltaMass> endNode = new Node<AmrtData, DeltaMass>(
									new AmrtData { MassCal = endType.mass }
									)
									{
										IsMax = true,
										Type = endType.type,
										LossType = endType.lossType,
										IsGhost = true
									};
								InsertNode(graph, endNode);
								// Create the new Sibling Node - exterior
								Node<AmrtData, DeltaMass> sibNode = new Node<AmrtData, DeltaMass>(
									new AmrtData { MassCal = endType.mass - cterm.mass }
									)
									{
										Type = endType.type,
										LossType = endType.lossType,
										IsGhost = true
									};
								InsertNode(graph, sibNode);
								graph.AddEdge(sibNode, endNode, cterm);
								endType.bFound = true;
								break;
							}
						}
					}
				}

				if (!endType.bFound)
				{
					// Fragment = More than two more AA
					foreach (DeltaMass cterm in termDeltas)
					{
						foreach (DeltaMass multi in _searchMultiDeltaAA)
						{
							double prev = endType.mass - cterm.mass - multi.mass;
							foreach (Node<AmrtData, DeltaMass> node in FindNodes(graph, prev))
							{
								// Create the new EndNode - interior
								Node<AmrtData, DeltaMass> endNode = new Node<AmrtData, DeltaMass>(
									new AmrtData { MassCal = endType.mass }
									)
									{
										IsMax = true,
										Type = endType.type,
										LossType = endType.lossType,
										IsGhost = true
									};
								InsertNode(graph, endNode);
								// Create the new Sibling Node - exterior
								Node<AmrtData, DeltaMass> sibNode = new Node<AmrtData, DeltaMass>(
									new AmrtData { MassCal = endType.mass - cterm.mass }
									)
									{
										Type = endType.type,
										LossType = endType.lossType,
										IsGhost = true
									};
								InsertNode(graph, sibNode);
								graph.AddEdge(sibNode, endNode, cterm); // doesn't change amrtdata
								endType.bFound = true;
								break;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Inserts at the binary-search position for the node's mass, before any existing nodes of
		/// equal mass. This keeps graph.Nodes in ascending order.
		/// </summary>
		public void InsertNode(Graph<AmrtData, DeltaMass> graph, Node<AmrtData, DeltaMass> node)
		{
			List<Node<AmrtData, DeltaMass>> nodes = graph.Nodes;
			int i = DeltaMassSearch.BinarySearchMass(nodes, 0, nodes.Count, node.Data.MassCal);
			nodes.Insert(i, node);
		}

		/// <summary>
		/// Adds a ghost start node at mass 0 (IsMin) and links it to the first node of each
		/// terminal delta. The terminal delta's mass is the first fragment mass itself, so the
		/// search looks for a node at exactly that mass.
		/// </summary>
		private void MarkTermStart(Graph<AmrtData, DeltaMass> graph, Fragment.Type type, List<DeltaMass> termDeltas)
		{
			// Mark excess AA at termini
			Node<AmrtData, DeltaMass> nodeStart = new Node<AmrtData, DeltaMass>(
				new AmrtData { MassCal = 0 }
			)
			{
				Type = type,
				IsGhost = true, // intermediate node
				IsMin = true
			}; // start node
			InsertNode(graph, nodeStart);
			foreach (DeltaMass deltaMass in termDeltas)
			{
				bool bFound = false;
				// Detect N-term delta changes
				foreach (Node<AmrtData, DeltaMass> node in FindNodes(graph, deltaMass.mass))
				{
					// that are next to a measured mass (accurate)
					// detla changes (from start)
					bFound = true;
					// A measured node reached from the start takes the fragment type of the chain
					// it begins.
					node.Type = type;
					graph.AddEdge(nodeStart, node, deltaMass); // detla changes (from start)
				}
				// Handle two AAs that may modify N-term (Serine?)
				if (!bFound)
				{
					// When no node sits at the terminal mass itself, a node one residue further up
					// justifies a ghost node at the terminal mass. The residue edge between them
					// is left for the main edge search. The search stops at the first residue that
					// matches.
					foreach (DeltaMass aa in _searchDeltaAA)
					{
						double next = deltaMass.mass + aa.mass;
						foreach (Node<AmrtData, DeltaMass> node in FindNodes(graph, next))
						{
							bFound = true;
							// Create a ghost node
							Node<AmrtData, DeltaMass> firstNode = new Node<AmrtData, DeltaMass>(
								new AmrtData { MassCal = deltaMass.mass }
							)
							{
								Type = type,
								IsGhost = true
							};
							InsertNode(graph, firstNode);
							graph.AddEdge(nodeStart, firstNode, deltaMass); // detla changes (from start)
							break;
						}
						if (bFound)
							break;
					}
				}

				if (!bFound)
				{
					// Handle multiple AAs that may modify N-term
					foreach (DeltaMass multi in _searchMultiDeltaAA)
					{
						double next = deltaMass.mass + multi.mass;
						foreach (Node<AmrtData, DeltaMass> node in FindNodes(graph, next))
						{
							bFound = true;
							// that are directly next to a measured mass (accurate)
							// Create a ghost node
							Node<AmrtData, DeltaMass> firstNode = new Node<AmrtData, DeltaMass>(
								new AmrtData { MassCal = deltaMass.mass }
							)
							{
								Type = type,
								IsGhost = true
							};
							InsertNode(graph, firstNode);
							graph.AddEdge(nodeStart, firstNode, deltaMass); // detla changes (from start)
							break;
						}
						if (bFound)
							break;
					}
				}
			}
		}

		/// <summary>
		/// Maps a neutral-loss type to the suffix used in dump paths. Types not listed, including
		/// None, give an empty string.
		/// </summary>
		private string LossTypeToString(Neutral.LossType type)
		{
			switch (type)
			{
				case Neutral.LossType.NH3:
					return "*";
				case Neutral.LossType.H2O:
					return "°";
				case Neutral.LossType.H3PO4:
					return "-H3PO4";
				case Neutral.LossType.MULTI_PHOSPHO:
					return "-Phospho";
				default:
					break;
			}
			return string.Empty;
		}

		// log (hierarchy)
		private void DumpEdge(StreamWriter writer, PepPrecursorProductMatch match, AmrtData parent, int iChain, int iPos, Edge<AmrtData, DeltaMass> edge, List<Edge<AmrtData, DeltaMass>> path, int modCount, int iH2OLossCount, int iNH3LossCount, int iH3PO4LossCount)
		{
			bool bHasMod = edge.Data.iVarMod >= 0;
			if (bHasMod)
			{
				// Paths are cut off at the fourth modified edge. The child filter below already
				// stops at a third modified edge.
				if (modCount == 3) // to reduce the noise-to-signal ratio
					return;
				modCount++;
			}

			switch (edge.Data.lossType)
			{
				case Neutral.LossType.H2O:
					iH2OLossCount++;
					break;
				case Neutral.LossType.NH3:
					iNH3LossCount++;
					break;
				case Neutral.LossType.H3PO4:
					iH3PO4LossCount++;
					break;
			}

			bool bEnd = false;
			bool bStartHere = false;
			if (path.Count > 0)
			{
				bStartHere = path[0].FromNode.IsMin;
				bEnd = edge.ToNode.IsMax;
			}

			// A chain running from a start node to an end node is written only if its losses match
			// the final edge's loss type. A final edge without a loss allows no losses on the
			// path, and a final H2O edge requires exactly one H2O loss and no other loss.
			if (bEnd)
			{
				if (bStartHere)
				{
					switch (edge.Data.lossType)
					{
						case Neutral.LossType.None:
							if (iH2OLossCount + iNH3LossCount + iH3PO4LossCount > 0)
								return;
							break;
						case Neutral.LossType.H2O:
							if (iH2OLossCount != 1
								|| (iNH3LossCount + iH3PO4LossCount) > 0)
								return;
							break;
						case Neutral.LossType.NH3:
							if (iNH3LossCount != 1
								|| (iH2OLossCount + iH3PO4LossCount) > 0)
								return;
							break;
						case Neutral.LossType.H3PO4:
							if (iH3PO4LossCount != 1
								|| (iH2OLossCount + iNH3LossCount) > 0)
								return;
							break;
					}
				}
			}


			StringBuilder mainPath = new StringBuilder();
			StringBuilder nodesPath = new StringBuilder();
			StringBuilder massPath = new StringBuilder();
			{
				bool bProcessedFirst = true;
				if (bStartHere)
				{
					if (bEnd)
					{
						// Start and end must have the same fragment type, for example a Y start
						// with a Y end. Otherwise the branch returns without writing the line or
						// visiting children.
						if (path[0].FromNode.Type != edge.ToNode.Type)
						{
							return; // no working cterm & nterm peptide
						}
					}
				}
				if (bEnd)
				{
					foreach (Edge<AmrtData, DeltaMass> pth in path)
					{
						if (bProcessedFirst)
						{
							// A chain from a start node begins with its type and "1", such as
							// "Y1->". Other chains begin with their first node's mass to one
							// decimal place and fill the node and count columns from that node.
							if (bStartHere)
								mainPath.AppendFormat("{0}1->", pth.FromNode.Type.ToString());
							else
							{
								mainPath.AppendFormat("{0}->", pth.FromNode.Data.MassCal.ToString("F1"));
								nodesPath.AppendFormat("{0}", pth.FromNode.Data.MassCal.ToString("F4"));
								massPath.AppendFormat("{0}", pth.FromNode.Data.Counts);
							}
							bProcessedFirst = false;
						}
						massPath.AppendFormat(" {0}", pth.ToNode.Data.Counts);
						nodesPath.AppendFormat(" {0}", pth.ToNode.Data.MassCal.ToString("F4"));
						if (!pth.Data.isGlyco)
						{
							mainPath.AppendFormat("{0}", pth.Data.rep);
							if (pth.Data.iVarMod != -1)
							{
								mainPath.Append("^");
							}
							if (pth.Data.lossType != Neutral.LossType.None)
							{
								if (pth.Data.lossType == Neutral.LossType.H2O)
									mainPath.Append('°'); // 176 
								else
									mainPath.AppendFormat("{0}", LossTypeToString(pth.Data.lossType));
							}
						}
						else
						{
							// Glycan edges are shown as a signed mass to four decimal places
							// instead of a residue symbol.
							mainPath.AppendFormat("{0}{1}", (pth.Data.mass > 0 ? "+" : ""), pth.Data.mass.ToString("F4"));
						}
					}
					mainPath.AppendFormat("={0}", edge.ToNode.Data.MassCal.ToString("F4"));
					if (bEnd)
					{
						mainPath.AppendFormat("{0}Max", edge.ToNode.Type.ToString());
					}
					// The columns are precursor mass, precursor retention time, node count (path
					// edges plus one), the sequence string, node masses and node counts.
					writer.WriteLine("{0},{1},{2},{3},{4},{5}"
						, parent.MassCal.ToString("F4")
						, parent.RetT.ToString("F4")
						, path.Count + 1
						, mainPath.ToString()
						, nodesPath.ToString()
						, massPath.ToString()
						);
				}
			}
			// Each child gets its own copy of the path, so sibling branches do not share edges.
			foreach (Edge<AmrtData, DeltaMass> subEdge in edge.ToNode.OutEdges)
			{
				List<Edge<AmrtData, DeltaMass>> subPath = new List<Edge<AmrtData, DeltaMass>>(path);
				subPath.Add(subEdge);
				// filter back to one?
				if (modCount >= 2 && subEdge.Data.iVarMod >= 0)
					continue;
				// This filter tests the current edge's loss type, not the child's. After an H2O or
				// NH3 edge no children are followed, and after an H3PO4 edge children are followed
				// only while the H3PO4 count is at most 2.
				switch (edge.Data.lossType)
				{
					case Neutral.LossType.H2O:
						if (iH2OLossCount > 0)
							continue;
						break;
					case Neutral.LossType.NH3:
						if (iNH3LossCount > 0)
							continue;
						break;
					case Neutral.LossType.H3PO4:
						if (iH3PO4LossCount > 2)
							continue;
						break;
				}
				DumpEdge(writer, match, parent, iChain, iPos + 1, subEdge, subPath, modCount, iH2OLossCount, iNH3LossCount, iH3PO4LossCount);
			}
		}

		/// <summary>
		/// Dump the algorithm search path to a file.  (a log type file)
		/// </summary>
		public void DumpGraph(string filename, bool bCreate, AmrtData parent, Graph<AmrtData, DeltaMass> graph)
		{
			// Overload without a match, which writes the shorter CSV header.
			this.DumpGraph(filename, bCreate, null, parent, graph);
		}

		public void DumpGraph(string filename, bool bCreate, PepPrecursorProductMatch match, AmrtData parent, Graph<AmrtData, DeltaMass> graph)
		{
			// bCreate overwrites the file and writes a header. Otherwise rows are appended with no
			// header.
			using (StreamWriter writer = bCreate ? File.CreateText(filename) : File.AppendText(filename))
			{
				// Log information
				if (bCreate)
				{
					if (match != null)
					{
						writer.WriteLine("Prot.Key,Prot.Accession,matchID,Pep.Sequence,Prec.Mass,Prec.RT,Chain.Length,Chain.seq,Chain.mass,Chain.inten");
					}
					else
					{
						writer.WriteLine("Prec.Mass,Prec.RT,Chain.Length,Chain.seq,Chain.mass,Chain.inten");
					}

				}
				int iChains = 0;
				// iChains counts every start node, but only edges leaving ghost start nodes begin
				// a walk.
				foreach (Node<AmrtData, DeltaMass> startNode in graph.StartNodes)
				{
					iChains++;
					foreach (Edge<AmrtData, DeltaMass> edge in startNode.OutEdges)
					{
						if (edge.FromNode.IsGhost) // temporal changes from start (delta masses)
						{
							int modCount = 0;
							int iH2OLossCount = 0;
							int iNH3LossCount = 0;
							int iH3PO4LossCount = 0;
							List<Edge<AmrtData, DeltaMass>> path = new List<Edge<AmrtData, DeltaMass>>();
							path.Add(edge);
							DumpEdge(writer, match, parent, iChains, 0, edge, path, modCount, iH2OLossCount, iNH3LossCount, iH3PO4LossCount); // no start ghost nodes
						}
					}
				}

			}
		}

		/// <summary>
		/// Y ions end at the full peptide mass, with an N-terminal residue as the last step, and
		/// start from C-terminal residues. B ions end at the peptide mass minus water and start
		/// from N-terminal residues. Each end is marked before its start.
		/// </summary>
		private void FindPeptideEnds(Graph<AmrtData, DeltaMass> graph, double peptideMass)
		{
			// Start at the C-term
			double ionYmax = peptideMass;
			MarkTermEnd(graph, ionYmax, Fragment.Type.Y, _searchNTermMasses);
			MarkTermStart(graph, Fragment.Type.Y, _searchCTermMasses);
			double ionBmax = peptideMass - WaterMass;
			MarkTermEnd(graph, ionBmax, Fragment.Type.B, _searchCTermMasses);
			MarkTermStart(graph, Fragment.Type.B, _searchNTermMasses);
		}

		/// <summary>
		/// Copies the input and sorts it by ascending MassCal, because the binary searches in
		/// SearchMassSorted expect mass order.
		/// </summary>
		public Graph<AmrtData, DeltaMass> Search(AmrtData parent, IEnumerable<AmrtData> unsortedData)
		{
			List<AmrtData> sortData = new List<AmrtData>(unsortedData);
			sortData.Sort(delegate(AmrtData x, AmrtData y)
			{
				if (x.MassCal < y.MassCal)
					return -1;
				if (x.MassCal > y.MassCal)
					return 1;
				return 0;
			});
			return SearchMassSorted(parent, sortData);
		}

		/// <summary>
		/// Searches the range from start up to length - 1, so length works as an exclusive end
		/// index. It returns the first index holding searchMass, or else the insertion point. For
		/// example, with masses 100, 200, 200 and 300, searching 200 gives 1 and searching 250
		/// gives 3.
		/// </summary>
		private static int BinarySearchMass(List<Node<AmrtData, DeltaMass>> data, int start, int length, double searchMass)
		{
			int lo = start;
			int hi = length - 1;
			while (lo <= hi)
			{
				// avoids overflow when lo and hi are both large positive numbers.
				int i = lo + ((hi - lo) >> 1);
				double measuredMass = data[i].Data.MassCal;
				if (measuredMass < searchMass)
				{
					lo = i + 1;
				}
				else if (measuredMass > searchMass)
				{
					hi = i - 1;
				}
				else
				{
					// first in the series
					while (i > 0 && data[i - 1].Data.MassCal == searchMass)
						i--;
					return i; // IS FIRST ONE IN STACK
				}
			}
			return lo;
		}

		/// <summary>
		/// The data must already be sorted by MassCal. Terminal marking runs before the edge pass,
		/// so ghost nodes take part in it.
		/// </summary>
		public Graph<AmrtData, DeltaMass> SearchMassSorted(AmrtData parent, List<AmrtData> sortedData)
		{
			Graph<AmrtData, DeltaMass> graph = new Graph<AmrtData, DeltaMass>();
			graph.AddRange(sortedData);


			// Edges between two measured nodes require an intensity ratio strictly between 1/3 and
			// 3. For example, counts of 300 and 100 give 3, which is rejected.
			const float UnderRatio = 1.0f / 3.0f;
			const float OverRatio = 3;
			if (!_isGlyco)
			{
				FindPeptideEnds(graph, parent.MassCal);

				List<Node<AmrtData, DeltaMass>> nodes = graph.Nodes;
				// The count is read after FindPeptideEnds has inserted its ghost nodes. Nothing is
				// inserted during the loop, so indices stay valid.
				int count = graph.Nodes.Count;
				for (int i = 0; i < count; i++)
				{
					Node<AmrtData, DeltaMass> curNode = nodes[i];

					// temporal changes
					foreach (DeltaMass curDeltaMass in _searchDeltaAA)
					{
						double curMass = curNode.Data.MassCal + curDeltaMass.mass;
						double delta = curMass * _ppm / 1e6;
						double lower = curMass - delta;
						double upper = curMass + delta;
						// Only nodes after i are searched, so an edge always points from a lower
						// index to a higher one.
						int ipos = BinarySearchMass(nodes, i + 1, count, lower);
						for (int j = ipos; j < count; j++)
						{
							Node<AmrtData, DeltaMass> node = nodes[j];
							if (node.Data.MassCal > upper)
							{
								break;
							}

							float ratio = 1;
							if (!curNode.IsGhost && !node.IsGhost)
							{
								// Counts are divided as floats. A zero denominator gives infinity
								// or NaN, both of which fail the range test, so no edge is added.
								ratio = curNode.Data.Counts / (float)node.Data.Counts;
							}
							if (ratio > UnderRatio && ratio < OverRatio)
							{
								graph.AddEdge(curNode, node, curDeltaMass);
							}
						}
					}
				}
			}
			else
			{ // glyco
				// The glyco path skips terminal marking and uses a wider intensity ratio window,
				// strictly between 1/5 and 5.
				int count = graph.Nodes.Count;
				List<Node<AmrtData, DeltaMass>> nodes = graph.Nodes;
				for (int i = 0; i < count; i++)
				{
					Node<AmrtData, DeltaMass> curNode = nodes[i];

					// temporal changes
					foreach (DeltaMass curDeltaMass in _searchDeltaGlyco)
					{
						double curMass = curNode.Data.MassCal + curDeltaMass.mass;
						double delta = curMass * _ppm / 1e6;
						double lower = curMass - delta;
						double upper = curMass + delta;
						int ipos = BinarySearchMass(nodes, i + 1, count, lower);
						for (int j = ipos; j < count; j++)
						{
							Node<AmrtData, DeltaMass> node = nodes[j];
							if (node.Data.MassCal > upper)
							{
								break;
							}

							float ratio = 1;
							if (!curNode.IsGhost && !node.IsGhost)
							{
								ratio = curNode.Data.Counts / (float)node.Data.Counts;
							}
							if (ratio > 1 / 5.0f && ratio < 5)
							{
								graph.AddEdge(curNode, node, curDeltaMass);
							}
						}
					}
				}
			}

			// Filter all un-needed ghost nodes
			{
				// Repeats until a pass finds nothing to remove. A C-terminal edge survives only
				// out of a start node or into a node with no outgoing edges, and an N-terminal
				// edge only into an end node or out of a node with no incoming edges. This keeps
				// terminal deltas at the ends of chains.
				bool bFoundGhost = true;
				List<Edge<AmrtData, DeltaMass>> removeEdge = new List<Edge<AmrtData, DeltaMass>>();
				while (bFoundGhost)
				{
					bFoundGhost = false;
					foreach (Edge<AmrtData, DeltaMass> edge in graph.Edges)
					{
						if (edge.Data.isCTerm && !edge.FromNode.IsMin && edge.ToNode.OutEdges.Count() > 0) // 0 count mean the node is at the closest to C-term. We can't desolve the node
						{
							bFoundGhost = true;
							removeEdge.Add(edge);
						}
						else if (edge.Data.isNTerm && !edge.ToNode.IsMax && edge.FromNode.InEdges.Count() > 0) // for N-term node, that 0 intensity mean the node is at the closest to N-term.
						{
							bFoundGhost = true;
							removeEdge.Add(edge);
						}
					}
					if (removeEdge.Count == 0)
						break;
					foreach (Edge<AmrtData, DeltaMass> edge in removeEdge)
					{
						graph.RemoveEdge(edge);
					}
				}
				return graph;
			}
		}

		#endregion //methods
	}
}
