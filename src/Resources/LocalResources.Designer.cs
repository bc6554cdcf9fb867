namespace Brarovo.Front.Api.BoiteNoire.Resources {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class LocalResources {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LocalResources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Brarovo.Front.Api.BoiteNoire.Resources.LocalResources", typeof(LocalResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Язык главного окна.
        /// </summary>
        internal static string CultureSetting {
            get {
                return ResourceManager.GetString("CultureSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Доставка.
        /// </summary>
        internal static string Delivery {
            get {
                return ResourceManager.GetString("Delivery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Устройство не проинициализировано.
        /// </summary>
        internal static string DeviceNotInitedError {
            get {
                return ResourceManager.GetString("DeviceNotInitedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Чек {0}.
        /// </summary>
        internal static string DocumentPrintingError {
            get {
                return ResourceManager.GetString("DocumentPrintingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось напечатать чек. Код ошибки: {0}, текст ошибки: {1}.
        /// </summary>
        internal static string DocumentPrintingErrorDialogMessage {
            get {
                return ResourceManager.GetString("DocumentPrintingErrorDialogMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нидерландский.
        /// </summary>
        internal static string DutchLanguageSetting {
            get {
                return ResourceManager.GetString("DutchLanguageSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Английский.
        /// </summary>
        internal static string EnglishLanguageSetting {
            get {
                return ResourceManager.GetString("EnglishLanguageSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет соединения с ФДМ.
        /// </summary>
        internal static string ErrorMessageNoConnectionWithFdm {
            get {
                return ResourceManager.GetString("ErrorMessageNoConnectionWithFdm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ключ работы с ФДМ.
        /// </summary>
        internal static string FDMKeySetting {
            get {
                return ResourceManager.GetString("FDMKeySetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Французский.
        /// </summary>
        internal static string FrenchLanguageSetting {
            get {
                return ResourceManager.GetString("FrenchLanguageSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Немецкий.
        /// </summary>
        internal static string GermanLanguageSetting {
            get {
                return ResourceManager.GetString("GermanLanguageSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неккоректно вычислена сумма для округления, разница с реальной {0}.
        /// </summary>
        internal static string IncorrectCashSumRounding {
            get {
                return ResourceManager.GetString("IncorrectCashSumRounding", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пользователь с таким номером не найден в учетной системе..
        /// </summary>
        internal static string IncorrectUserInsuranceNumber {
            get {
                return ResourceManager.GetString("IncorrectUserInsuranceNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Язык чека.
        /// </summary>
        internal static string LanguageSetting {
            get {
                return ResourceManager.GetString("LanguageSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Скидка.
        /// </summary>
        internal static string LineDiscount {
            get {
                return ResourceManager.GetString("LineDiscount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заказ перенесен со стола.
        /// </summary>
        internal static string MovingOrderFromTableReferenceFormat {
            get {
                return ResourceManager.GetString("MovingOrderFromTableReferenceFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заказ перенесен от официанта.
        /// </summary>
        internal static string MovingOrderFromWaiterReferenceFormat {
            get {
                return ResourceManager.GetString("MovingOrderFromWaiterReferenceFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заказ перенесен на стол.
        /// </summary>
        internal static string MovingOrderToTableReferenceFormat {
            get {
                return ResourceManager.GetString("MovingOrderToTableReferenceFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заказ передан официанту.
        /// </summary>
        internal static string MovingOrderToWaiterReferenceFormat {
            get {
                return ResourceManager.GetString("MovingOrderToWaiterReferenceFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заказ.
        /// </summary>
        internal static string Order {
            get {
                return ResourceManager.GetString("Order", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установка пассфразы для синхронизации с Braratro.
        /// </summary>
        internal static string PassPhraseSetting {
            get {
                return ResourceManager.GetString("PassPhraseSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не знаем, что напечатать, тип не найден..
        /// </summary>
        internal static string PaymentTypeWithIdNotFound {
            get {
                return ResourceManager.GetString("PaymentTypeWithIdNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Серийный номер устройства.
        /// </summary>
        internal static string PosSerialSetting {
            get {
                return ResourceManager.GetString("PosSerialSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Предоплата по заказу: {0}.
        /// </summary>
        internal static string PrepaymentForOrder_0 {
            get {
                return ResourceManager.GetString("PrepaymentForOrder_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Номер документа: {0}.
        ///&lt;CR /&gt;
        ///Дата создания: {1}.
        ///&lt;cr /&gt;
        ///Сумма: {2}$.
        ///&lt;CR /&gt;
        ///ФДМ: {3}.
        ///&lt;CR /&gt;
        ///Квитанция ККМ: {4}.
        ///&lt;CR /&gt;
        ///SN: {5}, SW: {6} от {7}#.
        ///&lt;N /&gt;.
        /// </summary>
        internal static string ReferenceFiscalTextFormat {
            get {
                return ResourceManager.GetString("ReferenceFiscalTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удается связаться с ФДМ, пробуем еще раз.
        /// </summary>
        internal static string RetryingPrintReceiptMessage {
            get {
                return ResourceManager.GetString("RetryingPrintReceiptMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Округление.
        /// </summary>
        internal static string RoundingPaymentName {
            get {
                return ResourceManager.GetString("RoundingPaymentName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не известно.
        /// </summary>
        internal static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Налоговая группа А в ФДМ.
        /// </summary>
        internal static string VatASetting {
            get {
                return ResourceManager.GetString("VatASetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Налоговая группа Б в ФДМ.
        /// </summary>
        internal static string VatBSetting {
            get {
                return ResourceManager.GetString("VatBSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Налоговая группа В в ФДМ.
        /// </summary>
        internal static string VatCSetting {
            get {
                return ResourceManager.GetString("VatCSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Налоговая группа Г в ФДМ.
        /// </summary>
        internal static string VatDSetting {
            get {
                return ResourceManager.GetString("VatDSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не нашли способ обработки этого значения НДС.
        /// </summary>
        internal static string VatWithIdNotFound {
            get {
                return ResourceManager.GetString("VatWithIdNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отмена предоплаты по заказу: {0}.
        /// </summary>
        internal static string VoidPrepaymentForOrder_0 {
            get {
                return ResourceManager.GetString("VoidPrepaymentForOrder_0", resourceCulture);
            }
        }
    }
}
