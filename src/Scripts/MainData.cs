/*
 * Plain holder of the observable fields, events and history the model keeps. MainModel writes them
 * and exposes them read-only as IViewField and IViewEvent.
 */
using Evledex.MVC;

public class MainData
{
    public ModelStringField invitationPromoCode = new ModelStringField(string.Empty);
    public ModelStringField promoImagePath = new ModelStringField(string.Empty);    
    public ModelStringField paymentInfo = new ModelStringField(string.Empty);
    /// <summary>
    /// Used as a 0/1 flag: SetPaymentInfo sets it to 0, and a successful login or payment-info send
    /// sets it to 1.
    /// </summary>
    public ModelIntField paymentInfoSent = new ModelIntField(string.Empty);

    public ModelStringField promoCode = new ModelStringField(string.Empty);
    public ModelIntField usersInvited = new ModelIntField(string.Empty);
    public ModelFloatField currencyModifier = new ModelFloatField(string.Empty);
    public ModelFloatField currencyEarned = new ModelFloatField(string.Empty);

    public ModelEvent onRegisterFailed = new ModelEvent();
    public ModelEvent onRegisterSuccess = new ModelEvent();

    public ModelEvent onVerificationFailed = new ModelEvent();
    public ModelEvent onVerificationSuccess = new ModelEvent();

    public ModelEvent onLoginFailed = new ModelEvent();
    public ModelEvent onLoginSuccess = new ModelEvent();
    
    public ModelEvent onUpdateActivityFailed = new ModelEvent();
    public ModelEvent onUpdateActivitySuccess = new ModelEvent();

    /// <summary>
    /// Replaced as a whole by each successful history response, so references to the old object or
    /// its list go stale.
    /// </summary>
    public CurrencyHistory currencyHistory = new CurrencyHistory();

    public ModelEvent onSendPaymentInfoFailed = new ModelEvent();
    public ModelEvent onSendPaymentInfoSuccess = new ModelEvent();
}
