/*
 * Empty marker types: BuyNow and Free both derive from the empty base option.
 */
using Ozeki.OzA_AList_adds;
using Ozeki.OzA_AbstractForm_adds;

namespace Ozeki{
  public class OzGPC_HowToBuyOption_BuyNow : OzGPC_HowToBuyOption{}

  public class OzGPC_HowToBuyOption_Free : OzGPC_HowToBuyOption{}

  public class OzGPC_HowToBuyOption { }
}
