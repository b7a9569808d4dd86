using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model.Definitions;

namespace Handelabra.SpiritIsland.Engine.Model
{
	/// <summary>
	/// A holder for pieces and an ordered card stack. The end of the card list is the top, and
	/// index 0 is the bottom.
	/// </summary>
	[System.Serializable]
    public class Location : BaseModel
    {
		private List<Piece> _pieces;
		private List<Card> _cards;
        public BaseModel Owner { get; private set; }
        public LocationType LocationType { get; private set; }
		public IEnumerable<Piece> Pieces { get { return _pieces; } }
		public IEnumerable<Card> Cards { get { return _cards; } }
        public int ShuffleCount { get; private set; }
		public int NumberOfPieces => Pieces.Count();
		public int NumberOfCards => Cards.Count();
		public int NumberOfInvaders => Pieces.Where(p => p.IsIslandPiece && (p as IslandPiece).IsInvader).Count();

		private string _title;
		public override string Title
        {
            get
            {
				// With no explicit title, this uses the owner's title, so Owner must be set.
				if (_title == null)
				{
					return $"{Owner.Title}'s {LocationType}";
				}
				else
				{
					return _title; 
				}
			}
        }

        public Location OwnerLocation => Owner as Location;
        public IEnumerable<FearCard> FearCards => Cards.Where(p => p is FearCard).Cast<FearCard>();
        public IEnumerable<TerrorLevelCard> TerrorLevelCards => Cards.Where(p => p is TerrorLevelCard).Cast<TerrorLevelCard>();
        public IEnumerable<InvaderCard> InvaderCards => Cards.Where(p => p is InvaderCard).Cast<InvaderCard>();
        public IEnumerable<Presence> Presence => Pieces.Where(p => p is Presence).Cast<Presence>();
        public IEnumerable<IslandPiece> IslandPieces => Pieces.Where(p => p is IslandPiece).Cast<IslandPiece>();
		public IEnumerable<IslandPiece> Explorers => IslandPieces.Where(p => p.IsExplorer).Cast<IslandPiece>();
		public IEnumerable<IslandPiece> Towns => IslandPieces.Where(p => p.IsTown).Cast<IslandPiece>();
		public IEnumerable<IslandPiece> Cities => IslandPieces.Where(p => p.IsCity).Cast<IslandPiece>();
        public IEnumerable<IslandPiece> Dahan => IslandPieces.Where(p => p.IsDahan).Cast<IslandPiece>();
        public IEnumerable<Piece> Blight => Pieces.Where(p => p.IsBlight);
        public Card TopCard => Cards.LastOrDefault();
        public Card BottomCard => Cards.FirstOrDefault();

		public Location(BaseModel owner, LocationType type, string identifier = null, string title = null)
		{
			Owner = owner;
			LocationType = type;
			Identifier = identifier;
			_title = title;
			_pieces = new List<Piece>();
			_cards = new List<Card>();
		}

		public void SetOwner(BaseModel owner)
		{
			Owner = owner;
		}

		public void AddPieces(IEnumerable<Piece> pieces)
		{
			foreach (Piece piece in pieces.ToList())
			{
				AddPiece(piece);
			}
		}

		//this gets reversed in order to maintain order when enumerated
		public void AddCards(IEnumerable<Card> cards, bool toBottom = false, int? toIndex = null)
		{
			foreach (Card card in cards.Reverse())
			{
				AddCard(card, toBottom, toIndex);
			}
		}

		/// <summary>
		/// A piece belongs to at most one location. It is detached from its old location before
		/// being added here. Adding a piece to the location it is already in does nothing.
		/// </summary>
		public void AddPiece(Piece piece)
		{
			if (piece != null)
			{
				if (!_pieces.Contains(piece))
				{
					if (piece.OwnerLocation != null)
					{
						piece.OwnerLocation.RemovePiece(piece);
					}
					_pieces.Add(piece);
					piece.SetOwnerLocation(this);
				}
			}
			else
			{
				Log.Error("AddPiece() was called with a null Piece to add to " + Title + ".");
			}
		}

		//Rules:
		//1) Cards that aren't flipped either:
		//   a) put to the bottom of the deck, or 
		//   b) add to the top of the deck, in the order they're removed originally, as they were removed in most-recent-first order from the top deck. Reverse them to be logical again.
		//2) Cards that are flipped, however, should be added back in the order, they were revealed: Least-recent first order, i.e. The order the normal cards are in.
		public void AddCard(Card card, bool toBottom = false, int? toIndex = null)
		{
			if (card != null)
			{
				if (toBottom && toIndex.HasValue)
				{
					Log.Warning("Location.AddCard() called with both \"toBottom\" set to true, and a \"toIndex\" value provided. \"toIndex\" takes priority.");
				}

				// The card is removed from its old location first. When the old location is this
				// one, the remaining indices shift before toIndex is applied.
				if (card.OwnerLocation != null)
				{
					card.OwnerLocation.RemoveCard(card);
				}
				if (toIndex != null)
				{
					_cards.Insert(toIndex.Value, card);
				}
				else if (toBottom)
				{
					_cards.Insert(0, card); //inserts as if the Location is a stack, back to front, first-in-last-out, i.e. "bottom-up" as seen from top (draw) to bottom (dead, or removed)
				}
				else
				{
					_cards.Add(card);//this WOULD just ADD it to the end of the list, or "back of the stack", assuming this Location is being used as a stack, first-in-last-out
				}
				card.SetOwnerLocation(this);
			}
			else
			{
				Log.Error("AddCard was called with a null Card to add to " + Title + ".");
			}
		}

		public void RemovePiece(Piece piece)
		{
			if (_pieces.Contains(piece))
			{
				_pieces.Remove(piece);
				piece.SetOwnerLocation(null);
			}
		}

		public void RemovePieces(IEnumerable<Piece> pieces)
		{
			foreach (Piece piece in pieces.ToList())
			{
				RemovePiece(piece);
			}
		}

		public void RemoveCard(Card card)
		{
			if (_cards.Contains(card))
			{
				_cards.Remove(card);
				card.SetOwnerLocation(null);
			}
		}

		/// <summary>
		/// ShuffleCount records how many times this stack has been shuffled.
		/// </summary>
		public void ShuffleCards(System.Random randomizer)
		{
			ShuffleCount++;
			_cards.Shuffle<Card>(randomizer);
		}

		public IEnumerable<Piece> FindPieces(System.Func<Piece, bool> pieceCriteria)
		{
			return Pieces.Where(pieceCriteria);
		}

		public IEnumerable<Card> FindCards(System.Func<Card, bool> cardCriteria)
		{
			return Cards.Where(cardCriteria);
		}

		//these move the card to the END of the list or the START of the list, where they'll be the topmost or bottommost card
		public void SetTopCard(Card card)
		{
			if (_cards.Contains(card))
			{
				_cards.Remove(card);
				_cards.Add(card);
			}
			else
			{
				Log.Warning("SetTopCard() called for Location " + Title + ", but Card was not found at location: " + card.Title);
			}
		}

		public void SetBottomCard(Card card)
		{
			if (_cards.Contains(card))
			{
				_cards.Remove(card);
				_cards.Insert(0, card);
			}
			else
			{
				Log.Warning("SetBottomCard() called for Location " + Title + ", but Card was not found at location: " + card.Title);
			}
		}

		public void FlipCardStack()
		{
			_cards.Reverse();
		}

		/// <summary>
		/// This returns the depth from the top: 0 is the top card. With 5 cards, the card at index
		/// 1 gives 3.
		/// </summary>
		public int GetCountFromTopOfLocation(Card card)
		{
			int? index = Cards.IndexOf(card);
			if (index != null)
			{
				return Cards.Count() - index.Value - 1;
			}
			else
			{
				return -1;
			}
		}
	}
}
