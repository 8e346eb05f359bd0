/*
 * An abstract MonoBehaviour base with four empty subclasses, which add no fields or behaviour.
 */
using UnityEngine;

public abstract class PurchasePopups : MonoBehaviour {
}

public class PurchasePopupWheel : PurchasePopups {

}

public class PurchasePopupShares : PurchasePopups {

}

public class PurchasePopupSkip : PurchasePopups {

}

public class PurchasePopupMulti : PurchasePopups {

}
