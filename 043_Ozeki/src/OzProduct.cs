using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
/// <summary>
/// A product is an Item available for purchase in the Ozeki store.
/// </summary>
[OzA_NiceTypeName("Product", ShortName = "Product")]
[OzA_Icon("layers-image.svg")]
[OzA_FormHeader(DescriptionLabel = "A product is an Item available for purchase in the Ozeki store.")]
[OzA_Description("A product is an Item available for purchase in the app store.")]
[DataContract(Name = "OzProduct", Namespace = "Ozeki")]
[OzA_ListHeader(RowClickBehaviour = OzEnum_RowClickBehaviour.Form)]
[KnownType("GetKnownTypes")]
public class OzProduct : OzManagedItemWithDetails
{
  #region Class fields

  [OzA_Fork(OzA_Fork.ForkMode.CopySerialized)]
  protected OzProductHeader _productheader;

  [DataMember]
  public Dictionary<string, List<OzProductVariation>> Variations;
  #endregion

  #region Class events

  public event EventHandler OnProductUpdated;

  public void CallOnProductUpdated()
  {
    // Raise is called even when nobody has subscribed to the event.
    OnProductUpdated.Raise(this, EventArgs.Empty);
  }
  #endregion

  #region Public properties

  [DataMember]
  [OzA_Form("ProductHeader")]
  public OzProductHeader ProductHeader
  {
    // Lazily creates the header on first read, so list columns and ToString never see a null
    // header, even after deserialisation left the field empty.
    get => _productheader ?? (_productheader = CreateHeader());
    // Assigning null is allowed; the next read then builds a fresh header through CreateHeader.
    set => _productheader = value;
  }
  #endregion

  #region Protected methods

  /// <summary>
  /// Create and return a new object that contains the information on this product.
  /// </summary>
  protected virtual OzProductHeader CreateHeader()
  {
    return new OzProductHeader();
  }
  #endregion

  #region Methods

  /// <summary>
  /// Return the computed (and potentially discounted) Price of this product when the product is purchased without any options.
  /// If the product has options that need to be selected in
  /// order to compute the price correctly, the object returned by this method should be considered a placeholder price.
  /// </summary>
  public virtual OzPrice Price(string variationName)
  {
    return new OzPrice();
  }

  /// <summary>
  /// Return the string representation of the object. Used in particular when the object is displayed in combo boxes.
  /// </summary>
  public override string ToString()
  {
    return ProductHeader.Name;
  }
  #endregion

  #region List properties

  /// <summary>
  /// Create a data property that is based on the information in ProductHeader. Used so that the product can be comfortably
  /// displayed in a list.
  /// </summary>
  [OzA_List("Icon", Type = typeof(OzGPC_Image), InitParameters = new object[] { "", "width:32px; height:32px" }, Order = 0)]
  public string Icon
  {
    get => ProductHeader.Icon;
  }

  [OzA_List("Title", Order = 1)]
  [OzA_Order(Direction = OzOrderDirection.Ascending)]
  public string Title
  {
    // An empty or null Title falls back to Name, so the sorted Title column still shows something.
    get => string.IsNullOrEmpty(ProductHeader.Title) ? ProductHeader.Name : ProductHeader.Title;
  }

  [OzA_List("Version", Order = 2)]
  public string Version
  {
    // A header with no version is listed as "1.0.0"; an empty string is kept as it is.
    get => ProductHeader.Version ?? "1.0.0";
  }

  [OzA_List("StoreName", Label = "Store", Order = 3)]
  public string StoreName
  {
    get => ProductHeader.StoreName;
  }

  [OzA_List("ContainerActions", Label = "Actions", Type = typeof(OzGPC_Container), SearchIgnore = true, Order = 4)]
  public virtual OzGPC ContainerActions
  {
    // Null here means no action controls; derived products override this to supply them.
    get => null;
  }
  #endregion

  #region Private fields

  static Type[] _knownTypes;
  #endregion

  #region Constructors

  static OzProduct()
  {
    // Scanned once per process when the type is first touched; types loaded into the domain later
    // are not included in the serializer's known types.
    _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzProduct), false);
  }
  #endregion

  #region Class methods

  [OzA_DoNotObfuscate]
  static Type[] GetKnownTypes()
  {
    return _knownTypes;
  }
  #endregion
}
}
