/*
 * Holds the static help content for the Help module, so there is no logic here, only text.
 * CategoryOrder is a fixed list of 15 category names. BuildAll builds every help entry in one
 * collection initializer, in source order. Each entry carries a title, category, icon and summary,
 * plus optional lists such as WhatItDoes, HowToUse, Tips, KeyFeatures and Related. BuildAll never
 * reads CategoryOrder, so sorting or grouping entries by category is left to whoever consumes both
 * members.
 */
using System.Collections.Generic;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Centralized catalog of features — the source of truth for "how it works" documentation in the Help module.</summary>
public static class HelpCatalog
{
    /// <summary>
    /// The names here are plain strings. Nothing in this file checks an entry's Category against
    /// this list. An entry whose Category is missing from the list, such as "Productivité", is not
    /// rejected here. Marking the field readonly only stops the field from being reassigned to a
    /// new list. Every caller still shares this one list instance and can add, remove or reorder
    /// its items.
    /// </summary>
    public static readonly List<string> CategoryOrder = new()
    {
        "Premiers pas",
        "Automatisation",
        "Comptabilité",
        "Ventes",
        "Achats",
        "Fiscalité",
        "Paie & RH",
        "Projets",
        "Communications",
        "CRM & Marketing",
        "Pilotage",
        "Services terrain",
        "Modules sectoriels",
        "Avancé",
        "Sécurité & Conformité"
    };

    /// <summary>
    /// Because the method is expression-bodied, each call builds a new list and new HelpEntry
    /// objects. Changing the returned entries does not affect later calls or other callers. Entries
    /// are not sorted by category. For example, several "Pilotage" entries sit between
    /// "Automatisation" ones, so a view that groups by category has to do the grouping itself.
    /// Entries that leave out HowToUse, Tips, Related or KeyFeatures simply never assign those
    /// properties.
    /// </summary>
    public static List<HelpEntry> BuildAll() => new()
    {
        // === Premiers pas ===
        new HelpEntry
        {
            // Titles are plain display text and are not keyed or checked for uniqueness in this
            // file. Several Related lists repeat another entry's Title word for word, for example
            // "Logs d'exécution" and "Conciliation bancaire". Renaming a Title here does not
            // update those strings, because nothing in this file links an entry to its related
            // entries.
            Title = "Bienvenue dans CyreNex",
            Category = "Premiers pas",
            Icon = "🏠",
            Summary = "CyreNex Accounting est un logiciel comptable complet pour PME québécoises. Il combine comptabilité, paie, facturation, inventaire, CRM, projets et bien plus en un seul outil. Voici comment commencer.",
            WhatItDoes = new() {
                "Centralise toute votre gestion d'entreprise (comptabilité, ventes, achats, paie, projets)",
                "Conçu pour le contexte québécois : TPS/TVQ, RRQ, AE, RQAP, CCQ, RAMQ, SAAQ",
                "Multi-entreprises, multi-devises, multi-utilisateurs",
                "Aucun frais récurrent caché : licence à vie incluse"
            },
            HowToUse = new() {
                "Cliquez sur Paramètres ⚙ en haut à droite pour configurer votre entreprise (NEQ, taxes, logo)",
                "Allez dans Plan comptable pour vérifier les comptes : 33 comptes québécois sont pré-remplis",
                "Créez vos premiers Clients et Fournisseurs",
                "Émettez votre première Facture : choisissez un client, ajoutez des lignes, les taxes se calculent automatiquement",
                "Importez vos transactions bancaires en CSV pour démarrer la conciliation"
            },
            Tips = new() {
                "Utilisez Ctrl+K depuis n'importe où pour faire une recherche globale (clients, factures, produits)",
                "Le bouton 🔔 en haut affiche les notifications d'activité récente",
                "Vos données sont dans la base PostgreSQL de votre entreprise sur le serveur CyreNex ; une sauvegarde chiffrée est prise chaque nuit (module Sauvegardes et restauration)"
            }
        },
        // === Automatisation ===
        new HelpEntry
        {
            Title = "Centre d'automatisation",
            Category = "Automatisation",
            Icon = "🤖",
            Summary = "Centre de contrôle pour activer/désactiver les automatisations métier (factures, taxes, sauvegardes, T4A) et les automatisations AI (catégorisation, génération de texte). Tout est désactivé par défaut — vous activez seulement ce dont vous avez besoin.",
            WhatItDoes = new() {
                "21 toggles métier : factures clients/fournisseurs récurrentes, relances, statements, rapports TPS/TVQ, T4A, T5018, Relevé 24, sauvegardes, audit sécurité",
                "9 toggles AI via Ollama local (LLM gratuit qui tourne sur votre poste)",
                "Heure d'exécution quotidienne configurable (0-23)",
                "Email du comptable pour réception automatique des rapports",
                "Seuil de confiance pour l'auto-match bancaire (défaut 0.85)",
                "Quota AI quotidien (défaut 200, 0 = illimité)"
            },
            HowToUse = new() {
                "Cliquez 🤖 Automatisation dans la barre supérieure",
                "Vérifiez que l'État du moteur AI affiche '✓ Ollama actif' (sinon démarrez Ollama localement)",
                "Activez les automatisations souhaitées (cochez les cases)",
                "Réglez l'heure d'exécution (6h matin par défaut) et email comptable",
                "Cliquez 💾 Enregistrer",
                "Le système exécute tout chaque jour à l'heure configurée — aucune intervention manuelle"
            },
            Tips = new() {
                "La sauvegarde de nuit se fait toute seule ; cochez le courriel de résultat pour être prévenu si elle échoue",
                "L'auto-match bancaire à 0.95 est conservateur ; baissez à 0.85 quand vos descriptions sont propres",
                "Le bouton ▶ Exécuter sur chaque ligne permet de tester immédiatement sans attendre l'heure programmée"
            },
            Related = new() { "Logs d'exécution", "Suggestions AI", "Conciliation bancaire" }
        },
        new HelpEntry
        {
            Title = "Logs d'exécution",
            Category = "Automatisation",
            Icon = "📋",
            Summary = "Vue des 7 derniers jours : combien de fois chaque automatisation s'est exécutée, succès/échecs, items traités, dernière exécution.",
            WhatItDoes = new() {
                "Liste des 11 automatisations avec statut",
                "Pour chaque : total exécutions · succès · items traités · dernière exécution",
                "Bouton ▶ Exécuter par ligne pour déclencher immédiatement"
            },
            Tips = new() {
                "Vérifiez régulièrement que vos automatisations fonctionnent (aucun échec)",
                "Si une automatisation a 'Jamais exécutée', vérifiez l'heure programmée"
            }
        },
        new HelpEntry
        {
            Title = "Envoi automatique des factures en brouillon",
            Category = "Automatisation",
            Icon = "📨",
            Summary = "Fait passer automatiquement les factures en brouillon (dont le client a un courriel valide) au statut « Envoyée » et les envoie au client par courriel.",
            WhatItDoes = new() {
                "Parcourt chaque jour, à l'heure programmée, toutes les factures en brouillon",
                "Pour chaque facture dont le client a un courriel valide : statut « Envoyée » et courriel envoyé au client",
                "Le client reçoit : numéro facture, total, date d'échéance",
                "Les relances et statements suivront automatiquement si activés"
            },
            Tips = new() {
                "Idéal pour les factures récurrentes auto-générées : zéro intervention",
                "Pour des factures personnalisées avec PDF, désactivez et envoyez manuellement"
            }
        },
        new HelpEntry
        {
            Title = "Génération automatique de portail client",
            Category = "Automatisation",
            Icon = "🔐",
            Summary = "Crée automatiquement un lien de portail client (token magic link) chaque fois qu'un nouveau client est ajouté avec une adresse email.",
            WhatItDoes = new() {
                "À chaque création d'un client qui a un courriel, si l'option « Générer un lien de portail client à chaque création de nouveau client » est cochée",
                "Génère un token ftp_xxx (SHA-256 stocké, plaintext jamais ré-exposé en list)",
                "Expiration 90 jours par défaut",
                "Note auto : « Auto-créé à la création du client (automatisation) »"
            },
            Tips = new() {
                "Le plaintext du token n'est PAS retourné dans cette automatisation — il faut générer manuellement et copier-coller la première fois si vous voulez l'envoyer au client",
                "Pour exposer le lien automatiquement par email, cochez aussi « Générer le sujet + corps des emails (factures, relances, statements) » dans le Centre d'automatisation"
            }
        },
        new HelpEntry
        {
            Title = "Import factures fournisseurs depuis email (IMAP)",
            Category = "Automatisation",
            Icon = "📥",
            Summary = "Service de scan IMAP qui surveille une boîte courriel dédiée et crée automatiquement un reçu « À extraire » dans Lecture des reçus (OCR) pour chaque PDF ou image joint à un message dont le sujet contient un mot-clé filtre.",
            WhatItDoes = new() {
                "Scan toutes les 30 minutes des boîtes courriel scannées actives",
                "Filtre : messages non-lus des 30 derniers jours, sujet contient mot-clé (facture/invoice/bill/receipt par défaut)",
                "Pour chaque pièce jointe acceptable (PDF/JPG/PNG) : copie temporaire sur le poste, puis ajout dans « Lecture des reçus (OCR) » comme reçu en attente",
                "Marque comme lu (optionnel) et déplace dans dossier 'Traité' (optionnel)",
                "Limite : 50 messages par scan par compte (sécurité)"
            },
            HowToUse = new() {
                "Configurez un compte courriel dédié (ex: factures@monentreprise.com) — NE PAS réutiliser votre compte personnel",
                "Ouvrez 🤖 Centre d'automatisation, section « Boîtes courriel scannées », puis cliquez « ➕ Ajouter »",
                "Renseignez le serveur IMAP et son port (ex. imap.monentreprise.ca, 993), le nom d'utilisateur, le mot de passe et les mots-clés à repérer, puis « 🔌 Tester »",
                "Cochez « Importer les factures fournisseurs depuis la boîte courriel (PDF + OCR) » dans 🤖 Centre d'automatisation",
                "Vérifiez les reçus en attente dans le module Lecture des reçus (OCR) ; convertissez en VendorBill manuellement"
            },
            Tips = new() {
                "Les mots de passe sont chiffrés via ASP.NET Data Protection (DPAPI sur Windows)",
                "Le système NE crée PAS de VendorBill automatiquement — vous validez chaque ReceiptOcr (sécurité contre spam)",
                "Pour Gmail : utilisez un mot de passe d'application, pas le mot de passe principal"
            },
            Related = new() { "Lecture des reçus (OCR)", "Fournisseurs", "Comptes fournisseurs" }
        },
        new HelpEntry
        {
            Title = "Mise à jour automatique du logiciel",
            Category = "Automatisation",
            Icon = "🚀",
            Summary = "Chaque amélioration ou correction du logiciel vous est signalée. Le logiciel vérifie lui-même s'il existe une nouvelle version : à la connexion, puis toutes les 4 heures tant qu'il reste ouvert, sous Windows comme sous Linux.",
            WhatItDoes = new() {
                "Vérification sans bloquer votre travail : 3 secondes après la connexion, puis toutes les 4 heures",
                "Fenêtre « Nouveautés depuis votre version » : seulement ce qui a changé depuis la version que vous avez, pas tout l'historique",
                "« Plus tard » : la fenêtre ne revient pas pendant la séance, mais un bouton « ⬆ Mise à jour » reste dans l'entête (à côté de la cloche 🔔) et une notification du système vous le rappelle une fois. Cliquez sur le bouton pour installer quand ça vous convient",
                "« Installer maintenant » : téléchargement, vérification de l'empreinte SHA-256 (un fichier qui ne peut pas être vérifié est refusé), puis le logiciel se ferme et se relance tout seul dans la nouvelle version",
                "Après la mise à jour : une fenêtre « CyreNex Accounting a été mis à jour » résume les nouveautés reçues",
                "Linux : même fonctionnement. L'archive est vérifiée, installée à la place de l'ancienne version, puis le logiciel redémarre. Si l'installation automatique échoue, la marche à suivre dans un terminal s'affiche, avec un bouton « Copier »",
                "À propos → « Vérifier les mises à jour » lance la vérification quand vous le voulez"
            },
            Tips = new() {
                "Une mise à jour obligatoire (correctif de sécurité, ou version trop ancienne pour fonctionner avec le serveur) ne peut pas être reportée : la fenêtre reste ouverte jusqu'à l'installation (ou « Quitter CyreNex »)",
                "Enregistrez votre travail avant de cliquer « Installer maintenant » : le logiciel se ferme pendant l'installation",
                "En cas de problème, le journal des mises à jour aide le soutien technique : Logs\\update.log dans le dossier de données du logiciel (%LOCALAPPDATA%\\CyreNex\\Accounting sous Windows, ~/.local/share/CyreNex/Accounting sous Linux)"
            }
        },
        new HelpEntry
        {
            Title = "Suggestions AI (Ollama local)",
            Category = "Automatisation",
            Icon = "🧠",
            Summary = "9 endpoints LLM via Ollama qui tourne sur votre poste localement (modèle llama3.3:70b par défaut). Aucun coût récurrent — tout reste sur votre machine.",
            WhatItDoes = new() {
                "Catégorisation transactions bancaires (suggère compte GL avec score)",
                "Rédaction des descriptions de lignes de facture (quelques points de forme → texte professionnel)",
                "Génération emails clients (sujet + corps adaptés au contexte)",
                "Explication d'anomalies en français",
                "Classification fournisseurs en catégorie de dépense",
                "Suggestion de tags pour documents",
                "Enrichissement OCR en JSON quand le regex échoue",
                "Résumé de conversations email"
            },
            Tips = new() {
                "Quota quotidien (200 par défaut) protège contre les boucles infinies — ajustable",
                "Si Ollama est down, les automatisations AI sont désactivées silencieusement (zéro impact sur le système)",
                "Modèles plus petits (qwen2.5-coder:14b) plus rapides mais moins précis"
            }
        },
        new HelpEntry
        {
            Title = "Alertes email stock faible",
            Category = "Automatisation",
            Icon = "📦",
            Summary = "Email quotidien listant tous les produits sous le seuil de réapprovisionnement, pour ne jamais être en rupture.",
            WhatItDoes = new() {
                "Détecte les produits actifs avec quantité en stock ≤ seuil de réapprovisionnement (seuil supérieur à 0)",
                "Email HTML avec tableau coloré : rouge pour rupture totale, jaune pour sous le seuil",
                "Colonnes : SKU · Nom · En stock · Seuil · Prix vente",
                "Envoyé au OwnerEmail à l'heure programmée"
            },
            HowToUse = new() {
                "Définissez ReorderLevel sur chaque Product que vous voulez surveiller",
                "Cochez « Alerte email pour produits sous le seuil de réapprovisionnement » dans 🤖 Centre d'automatisation",
                "Vérifiez votre email chaque jour — toute rupture imminente y est listée"
            },
            Tips = new() {
                "Mettez ReorderLevel = 0 pour désactiver le suivi sur un produit (vendu en commande spéciale)",
                "Combinez avec Bons de commande pour passer une commande en un clic"
            },
            Related = new() { "Inventaire", "Bons de commande" }
        },
        new HelpEntry
        {
            Title = "Rappels d'expiration d'abonnement client",
            Category = "Automatisation",
            Icon = "🔔",
            Summary = "Détecte les abonnements clients qui expirent dans X jours et envoie un rappel personnalisé pour faciliter le renouvellement.",
            WhatItDoes = new() {
                "Cherche les Subscription actifs avec EndDate dans la fenêtre [aujourd'hui+1, aujourd'hui+N]",
                "Pour chaque client avec email valide : envoie message personnalisé avec nom du plan, jours restants, tarif",
                "Délai de rappel configurable (30 jours avant l'échéance par défaut)"
            },
            Tips = new() {
                "Mettez à 7 jours pour les abonnements mensuels, 30 pour annuels",
                "Le client a tout le temps de répondre et renouveler"
            }
        },
        new HelpEntry
        {
            Title = "Rappel mensuel remise DAS",
            Category = "Automatisation",
            Icon = "💼",
            Summary = "Le 10 de chaque mois (5 jours avant la date limite du 15), email automatique avec le calcul exact des Déductions à la source à remettre.",
            WhatItDoes = new() {
                "Calcul automatique à partir des talons de paie du mois précédent : impôt fédéral, impôt provincial, RRQ, AE, RQAP",
                "Inclut la part employé ET la part employeur (RRQ ×1, AE ×1.4, RQAP ratio 0.752/0.494)",
                "Tableau HTML avec total à remettre + sujet email avec montant",
                "Envoyé au comptable (AccountantEmail) ou au propriétaire si non configuré"
            },
            Tips = new() {
                "Évite les pénalités de retard ARC + Revenu Québec",
                "Vérifiez les montants avant transmission via les portails employeur"
            },
            Related = new() { "Paie", "Compliance Québec" }
        },
        new HelpEntry
        {
            Title = "Rappel annuel T4 + Relevé 1",
            Category = "Automatisation",
            Icon = "📑",
            Summary = "Le 15 janvier de chaque année, sommaire global des paies de l'année précédente avec mapping aux cases T4 et Relevé 1.",
            WhatItDoes = new() {
                "Sommaire : nb employés, nb paies, salaires bruts totaux",
                "Totaux par déduction avec mapping cases T4 (16/17/18/22) et Relevé 1 (E/H)",
                "4 actions à effectuer avant le 28 février : émettre T4 + R1, transmettre aux gouvernements, distribuer aux employés"
            }
        },
        new HelpEntry
        {
            Title = "Rappel annuel CNESST",
            Category = "Automatisation",
            Icon = "🛡",
            Summary = "Le 15 février, email avec masse salariale annuelle + estimation de la prime CNESST selon votre taux de classification.",
            WhatItDoes = new() {
                "Calcul auto : masse salariale annuelle (salaires bruts) × taux configuré",
                "Date limite : 15 mars (Déclaration des salaires)",
                "Affiche masse salariale + nombre d'employés + prime estimée",
                "3 actions à effectuer : connexion portail CNESST, soumettre déclaration, payer ajustement"
            },
            Tips = new() {
                "Configurez le taux de classification dans 🤖 Centre d'automatisation",
                "Note : la masse réelle est plafonnée par employé (~91 000 $ en 2026), l'estimation n'inclut pas ce plafond"
            }
        },
        new HelpEntry
        {
            Title = "Email mensuel État des résultats (P&L)",
            Category = "Automatisation",
            Icon = "📊",
            Summary = "Le 1er de chaque mois, snapshot financier du mois précédent envoyé automatiquement au propriétaire.",
            WhatItDoes = new() {
                "Calcul : Revenus (Invoice subtotals) − Dépenses (VendorBill subtotals + Expenses) = Bénéfice brut",
                "Marge brute % calculée",
                "Tableau coloré (vert si bénéfice, rouge si perte)",
                "Top 5 clients du mois inclus"
            },
            Tips = new() {
                "Note : ce rapport simplifié ne tient pas compte des amortissements ni des talons de paie",
                "Pour le P&L complet, consultez le module Rapports financiers"
            }
        },
        new HelpEntry
        {
            Title = "Vieillissement clients hebdomadaire",
            Category = "Automatisation",
            Icon = "📨",
            Summary = "Chaque lundi matin, breakdown complet des comptes clients par tranches d'âge avec actions recommandées.",
            WhatItDoes = new() {
                "5 tranches : Courant / 1-30j / 31-60j / 61-90j / 90+j en retard",
                "Tableau coloré (jaune 1-60, rouge 61+) avec montant et % du total",
                "Actions recommandées dynamiques selon les tranches qui ont du contenu",
                "Top 10 factures en retard par montant"
            },
            HowToUse = new() {
                "Cochez « Email hebdomadaire (lundi) du vieillissement clients » dans 🤖 Centre d'automatisation",
                "Lundi matin, planifiez votre semaine de relances avec les actions suggérées",
                "Combinez avec « Envoyer automatiquement les relances aux factures en retard » pour automatiser entièrement les relances"
            }
        },
        new HelpEntry
        {
            Title = "Briefing matinal quotidien",
            Category = "Automatisation",
            Icon = "☀️",
            Summary = "Chaque jour ouvré (lun-ven), résumé court par email de l'activité d'hier + alertes du jour.",
            WhatItDoes = new() {
                "Activité d'hier : factures émises, paiements reçus (surligné vert), dépenses, factures fournisseurs, nouveaux clients",
                "Alertes du jour : factures à échéance aujourd'hui, paiements de loyer attendus",
                "Skip intelligent : si aucune activité ET aucune alerte, l'email n'est pas envoyé (évite le spam)",
                "Sujet dynamique mettant en avant l'info la plus marquante (ex: « 💵 X $ reçus hier »)"
            },
            Tips = new() {
                "Idéal pour démarrer la journée avec une vue claire de la santé de l'entreprise",
                "Combine bien avec Vieillissement hebdomadaire (lundi) et P&L mensuel (1er)"
            }
        },
        new HelpEntry
        {
            Title = "Customer Insights (analyse 360°)",
            Category = "Pilotage",
            Icon = "🎯",
            Summary = "Onglet Insights dans la fiche client : score de risque 0-100, KPIs all-time, comportement de paiement réel, et recommandations actionnables.",
            WhatItDoes = new() {
                "Calcule le délai moyen de paiement réel (date paiement − date émission)",
                "Compte les paiements en retard sur 12 mois glissants",
                "Score de risque pondéré : délai > 45j (+35), retards ≥ 5 (+30), solde > limite crédit (+25), factures en retard maintenant (+5/facture)",
                "3 niveaux : Faible (<30) / Modéré (30-59) / Élevé (≥60)",
                "Recommandations contextuelles : prepaiement, ajuster crédit, escompte fidélisation, etc."
            },
            HowToUse = new() {
                "Ouvrez la fiche d'un client",
                "Cliquez sur l'onglet 🎯 Insights",
                "Lisez le score + facteurs de risque + recommandations",
                "Ajustez votre comportement (limite de crédit, conditions de paiement) selon le profil"
            },
            Tips = new() {
                "Utilisez le score pour décider d'accorder du crédit ou exiger paiement avant livraison",
                "Le délai moyen indique le 'rythme' du client — adaptez vos relances en conséquence"
            },
            Related = new() { "Segmentation clients", "Vieillissement" }
        },
        new HelpEntry
        {
            Title = "Segmentation clients (vue portfolio)",
            Category = "Pilotage",
            Icon = "🎯",
            Summary = "Tous vos clients triés par score de risque décroissant. Les clients à risque élevé sont en haut — focus immédiat sur qui mérite attention.",
            WhatItDoes = new() {
                "Tableau triable : Score · Client · Total facturé · Solde dû · Délai moyen · Retards 12mo · En retard maintenant · Niveau",
                "5 KPIs en haut : Total clients, Risque élevé/modéré/faible, Solde total dû",
                "Lignes colorées : rouge pour risque élevé, jaune pour modéré",
                "Filtre par niveau ou Avec solde dû"
            },
            HowToUse = new() {
                "Ouvrez le module 🎯 Segmentation clients",
                "Filtrez sur 'Risque élevé' pour voir les clients problématiques",
                "Cliquez sur les noms pour ouvrir leurs fiches détaillées"
            },
            Tips = new() {
                "Idéal pour planifier les actions de la semaine : qui appeler, qui mettre en pre-paiement",
                "La vue portfolio met en lumière des patterns qu'on rate en regardant un client à la fois"
            }
        },
        new HelpEntry
        {
            Title = "Vendor Insights (analyse 360°)",
            Category = "Pilotage",
            Icon = "🎯",
            Summary = "Onglet Insights dans la fiche fournisseur : KPIs all-time, comportement de paiement (que VOUS faites), tendance d'achats, concentration % de vos achats totaux.",
            WhatItDoes = new() {
                "Total dépensé + total payé + solde à payer",
                "Délai moyen APRÈS échéance (combien de jours en retard vous payez)",
                "Croissance des achats vs 12 mois précédents",
                "Concentration : % des achats totaux représenté par ce fournisseur (≥30% = risque dépendance)",
                "Recommandations : diversifier (concentration élevée), payer à temps (relation), négocier remise volume (croissance), Net 60/90 (cash flow)"
            },
            Tips = new() {
                "Concentration ≥ 30% est un risque opérationnel — qu'arrive-t-il si ce fournisseur ferme ?",
                "Un excellent historique de paiement vous donne le levier pour négocier des conditions préférentielles"
            }
        },
        new HelpEntry
        {
            Title = "Segmentation fournisseurs (vue portfolio)",
            Category = "Pilotage",
            Icon = "🏢",
            Summary = "Tous vos fournisseurs triés par dépense des 12 derniers mois. Identifiez les concentrations à risque.",
            WhatItDoes = new() {
                "5 KPIs : Total fournisseurs, Concentration élevée (≥30%), Modérée, Achats 12 mois, Solde à payer total",
                "Tableau triable : Fournisseur · Achats 12mo · Solde dû · % du total · Niveau · Délai paiement · Retards 12mo",
                "Lignes jaune pâle pour concentration élevée (alerte dépendance)",
                "Filtre par niveau de concentration ou Avec solde dû"
            },
            Tips = new() {
                "Si un fournisseur représente ≥30% de vos achats, planifiez un plan B (alternatif identifié)",
                "La somme des concentrations devrait être 100% — utile pour vérifier la complétude des données"
            }
        },
        new HelpEntry
        {
            Title = "Rotation des stocks (Inventory Turnover)",
            Category = "Pilotage",
            Icon = "📊",
            Summary = "Analyse de chaque produit sur les 90 derniers jours : quels produits se vendent, lesquels prennent la poussière, capital immobilisé.",
            WhatItDoes = new() {
                "5 catégories de rotation : 🔥 Hot (≥1/jour), 🟠 Warm (0.1-1/jour), ❄ Cold (<0.1/jour), ⚠ Stuck (stock > 0 mais 0 vente sur 90 jours), 🚨 Rupture",
                "Jours de stock estimés (alerte orange si <14 jours sur Hot)",
                "Revenu 90 jours + valeur stock immobilisé par produit",
                "Tri par best-sellers (revenue 90j desc)"
            },
            HowToUse = new() {
                "Ouvrez 📊 Rotation des stocks",
                "Filtrez sur 'Stuck' pour voir le capital immobilisé à liquider",
                "Filtrez sur 'Hot avec days < 14' pour commander avant rupture",
                "Vérifiez la colonne Valeur pour identifier les Cold qui pèsent sur le bilan"
            },
            Tips = new() {
                "Stuck = vendre à prix réduit, mettre en promo, ou retourner au fournisseur si possible",
                "Hot avec stock faible = priorité de réapprovisionnement",
                "Cold avec valeur élevée = à éliminer du catalogue"
            },
            Related = new() { "Inventaire", "Bons de commande", "Alertes stock faible" }
        },
        new HelpEntry
        {
            Title = "Santé de l'entreprise (Company Insights)",
            Category = "Pilotage",
            Icon = "🩺",
            Summary = "Vue « pouls » de l'entreprise en un coup d'œil : score de santé 0-100, préoccupations, points positifs, KPIs synthétiques.",
            WhatItDoes = new() {
                "Score 0-100 calculé sur 6 facteurs : ratio AR en retard, ratio AP en retard, concentration fournisseurs (≥30%), produits Stuck, marge faible / perte, encaisse négative",
                "Classification : Excellente (≥80) · Bonne (60-79) · Modérée (40-59) · Préoccupante (<40)",
                "Liste textuelle des préoccupations détectées (en rouge)",
                "Liste des points positifs (en vert)",
                "5 sections KPIs : Clients (actifs, retards, AR), Fournisseurs (actifs, concentration, AP), Inventaire (Hot/Warm/Cold/Stuck/Rupture), Cash flow 30j (revenus, dépenses, profit, marge%, encaisse estimée)"
            },
            HowToUse = new() {
                "Ouvrez 🩺 Santé de l'entreprise dans la section Pilotage",
                "Lisez d'abord le score géant (couleur dynamique vert/bleu/orange/rouge)",
                "Si score < 80 : ouvrez la carte ⚠ Préoccupations pour voir les actions à prendre",
                "Croisez avec les modules concernés (clients en retard → Vieillissement, concentration → Segmentation fournisseurs)"
            },
            Tips = new() {
                "À consulter chaque lundi en complément du score hebdomadaire reçu par email",
                "Score ≥80 = focus croissance · 60-79 = surveiller · <60 = action immédiate requise",
                "Les KPIs sont en temps réel, pas figés sur l'export du score hebdo"
            },
            Related = new() { "Score de santé hebdo", "Vieillissement clients", "Segmentation fournisseurs", "Rotation des stocks" }
        },
        new HelpEntry
        {
            Title = "Score de santé hebdomadaire (email automatique)",
            Category = "Automatisation",
            Icon = "🩺",
            Summary = "Email reçu chaque lundi matin avec le score de santé entreprise (mêmes calculs que le module 🩺 Santé), pour réagir rapidement aux signaux faibles sans devoir ouvrir l'application.",
            WhatItDoes = new() {
                "Déclenché chaque lundi à l'heure configurée (défaut 6h)",
                "Email HTML avec : badge score géant coloré, liste des préoccupations (rouge), liste des points positifs (vert), tableau des KPIs (clients/AR, fournisseurs/AP, inventaire, cash flow 30j)",
                "Envoie au propriétaire (OwnerEmail dans les automatisations)",
                "Skip intelligent : si aucune donnée pertinente (entreprise vide), n'envoie pas"
            },
            HowToUse = new() {
                "Ouvrez 🤖 Centre d'automatisation",
                "Cochez « Email hebdomadaire (lundi) du score de santé entreprise »",
                "Vérifiez que l'email du propriétaire est configuré (sinon, saisissez-le dans l'assistant de démarrage rapide du 🤖 Centre d'automatisation)",
                "💾 Enregistrez. Le prochain lundi à 6h, l'email sera envoyé.",
                "Bouton ▶ Exécuter dans Centre d'automatisation pour tester immédiatement"
            },
            Tips = new() {
                "Reçoit aussi le briefing quotidien (lun-ven) et le vieillissement hebdo (lundi) → trio de reporting automatique",
                "Si le score chute brusquement vs la semaine précédente, c'est le signal d'alerte le plus précieux",
                "Combine avec l'email mensuel P&L (1er du mois) pour avoir les 3 horizons : quotidien · hebdo · mensuel"
            },
            Related = new() { "Santé de l'entreprise", "Briefing quotidien", "Vieillissement hebdomadaire" }
        },
        new HelpEntry
        {
            Title = "Rappel d'expiration de soumission (email auto au client)",
            Category = "Automatisation",
            Icon = "📋",
            Summary = "Quand une de vos soumissions arrive à quelques jours de son expiration, CyreNex envoie automatiquement un email au client pour lui rappeler de la valider — pour éviter de perdre l'opportunité commerciale.",
            WhatItDoes = new() {
                "Tâche quotidienne : balaye les soumissions au statut Sent dont ExpiryDate ∈ [aujourd'hui+1 .. aujourd'hui+N]",
                "N est configurable (défaut 3 jours) — le seuil le plus utile pour relancer un client juste avant qu'il ne soit trop tard",
                "Email professionnel français : numéro de soumission, montant, date d'expiration, urgence (« demain » ou « dans X jour(s) »)",
                "Anti-doublon : ne ré-envoie pas le même rappel deux fois le même jour (même si on relance Run-Now)",
                "Les soumissions brouillon, acceptées, refusées, expirées ou déjà converties en facture ne reçoivent pas de rappel : seules les soumissions envoyées en reçoivent un"
            },
            HowToUse = new() {
                "Ouvrez 🤖 Centre d'automatisation",
                "Cochez « Rappel d'expiration de soumission au client »",
                "Ajustez le nombre de jours avant expiration (défaut 3)",
                "💾 Enregistrez. Les rappels seront envoyés le jour J-N à l'heure configurée.",
                "Bouton ▶ Exécuter pour tester immédiatement"
            },
            Tips = new() {
                "Combinez avec une ExpiryDate raisonnable (15-30 jours) pour donner au client le temps de réagir",
                "Si vous voulez plusieurs niveaux de rappels (ex. J-7 + J-1), ajustez ExpiryDate plutôt que d'activer plusieurs fois",
                "Un client qui ne répond pas à 2 rappels = signal qu'il faut suivre par téléphone"
            },
            Related = new() { "Soumissions", "Centre d'automatisation", "Conversion soumission → facture" }
        },
        new HelpEntry
        {
            Title = "Rappels d'échéance — factures fournisseurs à payer",
            Category = "Automatisation",
            Icon = "💰",
            Summary = "Email matinal au propriétaire qui liste toutes les factures fournisseurs à payer dans les X prochains jours, regroupées par échéance. Ne payez plus jamais en retard.",
            WhatItDoes = new() {
                "Tâche quotidienne : repère les factures fournisseurs en attente ou approuvées, non payées, dont l'échéance tombe d'ici N jours",
                "N est configurable (défaut 3 jours) — assez pour planifier les paiements de la semaine",
                "Email HTML groupé par échéance : 📕 Aujourd'hui, 📙 Demain, 📒 Dans X jours",
                "Pour chaque facture : fournisseur, numéro, solde dû",
                "Sujet de l'email : alerte ⚠ si une facture est due aujourd'hui, sinon style standard",
                "Skip silencieux : si rien à payer, n'envoie pas d'email"
            },
            HowToUse = new() {
                "Ouvrez 🤖 Centre d'automatisation",
                "Cochez « Rappel des factures fournisseurs à payer (groupé par échéance) »",
                "Ajustez le nombre de jours d'avance (défaut 3)",
                "Vérifiez que l'email du propriétaire est configuré",
                "💾 Enregistrez. L'email arrivera chaque matin à l'heure configurée.",
                "Bouton ▶ Exécuter pour test immédiat"
            },
            Tips = new() {
                "💡 Réglez à 5-7 jours si vous payez par chèque postal (latence)",
                "💡 Réglez à 1-2 jours si vous payez en ligne (faible latence)",
                "Combine avec l'automatisation « Auto-rapprocher transactions bancaires » pour garder l'AP propre",
                "Si une facture offre un escompte 2/10 net 30, payez avant 10 jours pour économiser 2%"
            },
            Related = new() { "Comptes fournisseurs", "Centre d'automatisation", "Vieillissement à payer" }
        },
        new HelpEntry
        {
            Title = "Actions urgentes (widget tableau de bord)",
            Category = "Pilotage",
            Icon = "🚨",
            Summary = "Widget en bas du tableau de bord qui regroupe en un seul endroit toutes les choses à faire aujourd'hui. Click → ouvre le module concerné.",
            WhatItDoes = new() {
                "🔴 High — Factures clients en retard, factures fournisseurs dues aujourd'hui",
                "🟠 Medium — Factures fournisseurs à payer cette semaine, soumissions expirantes (≤3j), produits sous le seuil",
                "🟡 Low — Factures fournisseurs en attente d'approbation, transactions bancaires non rapprochées",
                "Tri par priorité : rouge → orange → gris",
                "Bouton → pour naviguer directement vers le module concerné",
                "Sommaire compact : « X urgentes · Y cette semaine · Z à surveiller »",
                "« ✅ Tout est sous contrôle » si rien à faire"
            },
            Tips = new() {
                "Consultez ce widget au début de chaque journée pour planifier vos priorités",
                "Si le widget est vide, c'est que vous êtes à jour — bravo !",
                "Combiné avec le score de santé (Phase 108), donne une vue d'ensemble immédiate"
            },
            Related = new() { "Tableau de bord", "Santé de l'entreprise", "Vieillissement clients" }
        },
        new HelpEntry
        {
            Title = "Vérification de la limite de crédit client (avant facture)",
            Category = "Ventes",
            Icon = "🛡",
            Summary = "Avertissement automatique avant de sauvegarder une facture qui pousserait le client au-dessus de sa limite de crédit configurée.",
            WhatItDoes = new() {
                "Calcule en temps réel le solde dû actuel + projection avec la nouvelle facture",
                "Compare au champ CreditLimit du client",
                "Si dépassement → dialogue de confirmation explicite (montants détaillés, % d'utilisation)",
                "Si proche limite (≥ 80%) → avertissement non bloquant",
                "Skip si la limite est 0 (= illimité, défaut pour clients de confiance)",
                "L'utilisateur peut quand même valider — c'est juste un garde-fou"
            },
            HowToUse = new() {
                "Ouvrez la fiche d'un client",
                "Définissez sa limite de crédit (Modifier → CreditLimit, en dollars)",
                "Lors de la création d'une facture, l'avertissement apparaît automatiquement si le total dépasserait la limite",
                "Cliquez « Continuer » pour passer outre, « Annuler » pour modifier la facture"
            },
            Tips = new() {
                "Réservez la limite de crédit aux clients à risque (paiement lent, montant exposé important)",
                "Pour vos clients de confiance, laissez la limite à 0",
                "L'avertissement est une suggestion — vous décidez"
            },
            Related = new() { "Clients", "Facturation", "Indicateur crédit liste clients" }
        },
        new HelpEntry
        {
            Title = "Indicateur crédit dans la liste des clients",
            Category = "Ventes",
            Icon = "💳",
            Summary = "Badge coloré sur chaque ligne de la liste clients montrant l'utilisation actuelle de la limite de crédit. Identifiez en un coup d'œil les clients à risque.",
            WhatItDoes = new() {
                "Calcule en temps réel le pourcentage utilisé de la limite",
                "Badge vert (OK) · orange (≥ 80% NearLimit) · rouge (OverLimit) · gris (NoLimit)",
                "Compteur en haut de la liste : « X dépassement(s) · Y proche(s) limite »",
                "Tri possible par ce critère (les plus risqués apparaissent en premier dans le compteur)"
            },
            Tips = new() {
                "Si un client devient rouge, contactez-le pour récupérer le solde avant de lui vendre plus",
                "Combinez avec la Segmentation clients (Phase 100) pour identifier les patterns de risque"
            },
            Related = new() { "Clients", "Segmentation clients", "Vérification limite crédit" }
        },
        new HelpEntry
        {
            Title = "Email automatique de remerciement après paiement reçu",
            Category = "Automatisation",
            Icon = "🙏",
            Summary = "Quand vous enregistrez un paiement client, un email part automatiquement vers le client confirmant la réception. Sert de preuve de réception.",
            WhatItDoes = new() {
                "Email français professionnel : montant reçu, date, n° de facture",
                "Si entièrement réglée → message « Cette facture est maintenant entièrement réglée. »",
                "Si paiement partiel → indique le solde restant",
                "**🧾 PDF reçu** automatiquement attaché en pièce jointe (Phase 132)",
                "Skip silencieux si email du client absent",
                "Best-effort : si SMTP plante, le paiement est quand même enregistré"
            },
            HowToUse = new() {
                "Ouvrez 🤖 Centre d'automatisation",
                "Cochez « Email automatique de remerciement au client à la réception de chaque paiement »",
                "💾 Enregistrez. Effet immédiat — déclenché à chaque enregistrement de paiement (manuel ou via Stripe webhook)"
            },
            Tips = new() {
                "Réduit les disputes « je n'ai pas vu mon paiement »",
                "Améliore les relations client (touche professionnelle sans effort)",
                "Couvre AUSSI les paiements automatiques via Stripe webhook"
            },
            Related = new() { "Centre d'automatisation", "Paiements clients", "Reçu paiement PDF" }
        },
        new HelpEntry
        {
            Title = "Email d'accueil avec lien portail (nouveau client)",
            Category = "Automatisation",
            Icon = "👋",
            Summary = "Quand vous créez un nouveau client (avec email), un email de bienvenue part automatiquement avec son lien personnel d'accès au portail.",
            WhatItDoes = new() {
                "Génère un token de portail valide 90 jours",
                "Envoie un email HTML avec bouton coloré « 🔐 Accéder à mon portail »",
                "Mot de bienvenue + invitation à contacter l'entreprise",
                "Mention de l'expiration du lien",
                "Best-effort : si SMTP plante, le client + token sont quand même créés"
            },
            HowToUse = new() {
                "Activez « Auto-créer portail à la création d'un nouveau client » dans 🤖 Centre d'automatisation",
                "Lors de la création d'un client avec email, l'email part automatiquement",
                "Pour réenvoyer le lien plus tard, utilisez le bouton « 🔐 Renvoyer lien portail » sur la fiche client"
            },
            Related = new() { "Clients", "Portail client", "Renvoyer lien portail" }
        },
        new HelpEntry
        {
            Title = "Renvoyer le lien portail (fiche client)",
            Category = "Ventes",
            Icon = "🔐",
            Summary = "Bouton dans les actions rapides du détail client pour régénérer + envoyer un nouveau lien de portail. Utile si le client a perdu son lien.",
            WhatItDoes = new() {
                "Génère un nouveau token de portail (90 jours)",
                "L'email part automatiquement vers le client (avant : copier-coller manuel)",
                "Dialogue de confirmation explicite avant l'envoi",
                "L'ancien lien reste actif jusqu'à expiration sauf révocation manuelle"
            },
            HowToUse = new() {
                "Ouvrez la fiche du client",
                "Section « Actions rapides » → bouton « 🔐 Renvoyer lien portail »",
                "Confirmez dans le dialogue",
                "Toast de succès avec l'email de destination"
            },
            Tips = new() {
                "Si vous voulez révoquer l'ancien lien après envoi du nouveau, utilisez l'API ou la liste des tokens",
                "Le client peut conserver plusieurs liens actifs (ex. ordinateur + téléphone)"
            },
            Related = new() { "Clients", "Portail client", "Email d'accueil avec lien portail" }
        },
        new HelpEntry
        {
            Title = "Reçu de paiement PDF (téléchargement + email)",
            Category = "Ventes",
            Icon = "🧾",
            Summary = "PDF officiel professionnel généré automatiquement pour chaque paiement enregistré. Envoyé en pièce jointe de l'email de remerciement.",
            WhatItDoes = new() {
                "PDF Letter portrait avec en-tête vert + branding tenant + logo",
                "Carte « MONTANT REÇU » géante : montant + date + méthode + référence",
                "Section client (nom, email, téléphone) + facture référence",
                "Application du paiement : total facture, total payé, solde restant",
                "Mention « 0,00 $ — RÉGLÉE » en vert si entièrement payée",
                "Notes optionnelles + N° TPS/TVQ",
                "Auto-attaché à l'email de remerciement (Phase 126) si activé"
            },
            HowToUse = new() {
                "Endpoint API : `GET /api/tenant/invoices/{invoiceId}/payments/{paymentId}/receipt-pdf`",
                "Activez « Email de remerciement » dans Centre d'automatisation pour envoi automatique avec PDF en pièce jointe"
            },
            Tips = new() {
                "Sert de preuve formelle de réception — réduit les disputes",
                "Imprimable pour l'archivage comptable du client",
                "Le format professionnel valorise votre image de marque"
            },
            Related = new() { "Paiements clients", "Email remerciement paiement", "Configuration entreprise (logo)" }
        },
        new HelpEntry
        {
            Title = "Email de confirmation au fournisseur (paiement sortant)",
            Category = "Automatisation",
            Icon = "📤",
            Summary = "Quand vous payez un fournisseur, lui envoyer un email de confirmation. Symétrie côté AP de l'email de remerciement client.",
            WhatItDoes = new() {
                "Email français professionnel : montant payé, date, n° de facture",
                "Méthode de paiement (Comptant, Chèque, Virement Interac, BankTransfer, etc.) + référence",
                "Si entièrement payée → message « Cette facture est maintenant entièrement réglée. »",
                "Si paiement partiel → indique le solde restant",
                "Mention de l'entreprise expéditrice (votre LegalName)",
                "Best-effort : si SMTP plante, le paiement est quand même enregistré"
            },
            HowToUse = new() {
                "Ouvrez 🤖 Centre d'automatisation",
                "Cochez « Email de confirmation au fournisseur lors du paiement d'une de ses factures »",
                "💾 Enregistrez. Effet immédiat sur chaque enregistrement de paiement fournisseur."
            },
            Tips = new() {
                "Réduit les suivis manuels (« avez-vous reçu mon paiement ? »)",
                "Améliore la relation fournisseur (transparence professionnelle)",
                "Couvre AUSSI les paiements via auto-match bancaire"
            },
            Related = new() { "Centre d'automatisation", "Paiements fournisseurs" }
        },
        new HelpEntry
        {
            Title = "Ventes par produit (best-sellers)",
            Category = "Pilotage",
            Icon = "📈",
            Summary = "Top des produits triés par revenu sur une période. Distinct de Rotation des stocks (qui mesure rotation/capital) — focus revenu pur.",
            WhatItDoes = new() {
                "4 KPIs : Revenu total HT · Quantité totale · Produits distincts · # Factures",
                "Tableau Top 100 trié par revenu décroissant",
                "🥇🥈🥉 Médailles pour les 3 premiers, puis #4, #5...",
                "Pour chaque produit : SKU, nom, qté vendue, revenu, # factures, prix moyen, dernière vente, stock actuel",
                "« Rupture » en rouge si stock ≤ 0",
                "« (inactif) » sur produits désactivés mais qui ont vendu dans la période",
                "Date pickers pour sélectionner la période (défaut 3 derniers mois)"
            },
            HowToUse = new() {
                "Ouvrez 📈 Ventes par produit dans la sidebar (Pilotage)",
                "Ajustez les dates Du/Au selon votre période d'analyse",
                "Cliquez 🔄 Actualiser",
                "Identifiez vos best-sellers (médailles) et planifiez votre inventaire"
            },
            Tips = new() {
                "Comparez avec Rotation des stocks (Phase 105) : un produit peut être Hot (rotation) sans être top revenu (faible prix)",
                "Les produits avec « (inactif) » mais bons revenus → candidats à réactiver",
                "Stock « Rupture » sur un best-seller = priorité absolue de réapprovisionnement"
            },
            Related = new() { "Inventaire", "Rotation des stocks", "Bons de commande" }
        },
        new HelpEntry
        {
            Title = "Détection des clients dormants",
            Category = "Pilotage",
            Icon = "💤",
            Summary = "Endpoint pour identifier les clients actifs qui n'ont eu aucune facture depuis N mois. Aide à réactiver commercialement ou archiver pour réduire le bruit.",
            WhatItDoes = new() {
                "Liste les clients actifs sans facture (annulées exclues) depuis au moins N mois (6 par défaut, 60 au maximum)",
                "Tri par revenu lifetime décroissant — les plus précieux à réactiver en premier",
                "Status « Dormant » (avait des factures mais > N mois) ou « NeverBilled » (jamais facturé)",
                "Compteurs : total clients actifs, # inactifs, # dormants, # jamais facturés, revenu lifetime à risque",
                "Pour chaque client : numéro, nom, email, téléphone, dernière facture, jours depuis dernière activité, revenu lifetime, date de création"
            },
            HowToUse = new() {
                "Endpoint API : `GET /api/tenant/customers/inactive?months=6&top=100`",
                "Personnalisez la période avec `months` (1-60)",
                "Limitez le nombre de résultats avec `top` (1-500, défaut 100)",
                "Pour les clients à fort revenu lifetime mais inactifs : campagne de réactivation prioritaire",
                "Pour les NeverBilled créés depuis longtemps : envisager de les désactiver ou de les contacter"
            },
            Tips = new() {
                "💡 Réglez à 12 mois pour identifier les clients perdus à long terme",
                "💡 Réglez à 3 mois pour repérer les premiers signaux de désengagement",
                "Combinez avec Customer Insights (Phase 99) pour comprendre POURQUOI ils sont inactifs"
            },
            Related = new() { "Clients", "Customer Insights", "Segmentation clients" }
        },
        new HelpEntry
        {
            Title = "Filtres rapides sur les listes (Factures, Soumissions, BC, AP)",
            Category = "Productivité",
            Icon = "🔍",
            Summary = "Boutons de filtre dans la toolbar de chaque liste pour retrouver en un clic tout document à action immédiate.",
            WhatItDoes = new() {
                "**Factures clients** : Toutes / 📝 Brouillons / ⚠ En retard / ✓ Payées",
                "**Factures fournisseurs** : Toutes / 📥 À approuver / ⚠ En retard / ✓ Payées",
                "**Soumissions** : Toutes / 📝 Brouillons / 📤 Envoyées / ✓ Acceptées / ⏰ Expirées",
                "**Bons de commande** : Tous / 📝 Brouillons / 📤 Envoyés (incl. PartiellementReçus) / ✓ Reçus",
                "Bouton actif mis en évidence (style primary)",
                "Compteur dynamique selon le filtre (« X brouillons », « Y en retard », etc.)",
                "Filtrage côté client : instantané, pas de re-fetch"
            },
            Tips = new() {
                "💡 Le matin : cliquez « ⚠ En retard » dans Factures → liste des relances à faire",
                "💡 Avant déjeuner : cliquez « 📝 Brouillons » → factures à finaliser et envoyer",
                "💡 Suivi mensuel : cliquez « ✓ Payées » → vos recettes du mois",
                "Le filtre « ⏰ Expirées » des soumissions repère aussi les soumissions envoyées dont la date de validité est passée (pas encore marquées « Expirée »)"
            },
            Related = new() { "Factures", "Comptes à payer", "Soumissions", "Bons de commande" }
        },
        new HelpEntry
        {
            Title = "Colonne « Dernière facture » dans listes Clients/Fournisseurs",
            Category = "Pilotage",
            Icon = "📅",
            Summary = "Affichage relatif coloré de la date de dernière facture pour chaque ligne. Identifiez d'un coup d'œil les actifs vs les dormants.",
            WhatItDoes = new() {
                "**Affichage relatif** : « Aujourd'hui », « Hier », « Il y a 3 jours », « Il y a 5 sem. », « Il y a 4 mois »",
                "Date complète si > 1 an",
                "« Jamais facturé » pour les nouvelles entités",
                "**Couleur dynamique** : 🟢 vert (≤ 30j actif) · noir (≤ 90j normal) · 🟠 orange (≤ 180j à surveiller) · 🔴 rouge (> 180j dormant)",
                "Présent sur la liste Clients ET la liste Fournisseurs (symétrie AR/AP)"
            },
            Tips = new() {
                "💡 Combinez avec le filtre « Avec solde dû » (futur) pour identifier les clients à relancer en priorité",
                "💡 Un fournisseur stratégique en rouge = signal d'alerte sur la supply chain",
                "Endpoints : `/customers/last-activity` et `/vendors/last-activity` (1 appel pour TOUS)"
            },
            Related = new() { "Clients", "Fournisseurs", "Détection des dormants" }
        },
        new HelpEntry
        {
            Title = "Top 5 produits du mois (widget tableau de bord)",
            Category = "Pilotage",
            Icon = "📈",
            Summary = "Widget en bas du tableau de bord montrant les 5 produits avec le plus de revenu pour le mois en cours. Visibilité immédiate des best-sellers.",
            WhatItDoes = new() {
                "🥇🥈🥉 Médailles colorées (gold/argent/bronze) pour les 3 premiers",
                "#4 et #5 en gris",
                "Pour chaque produit : nom + revenu HT (en vert)",
                "Mise à jour automatique au chargement du tableau de bord",
                "« Aucune vente de produits ce mois » si liste vide",
                "Réutilise l'endpoint Phase 136 avec from=premierJourDuMois&to=aujourd'hui&top=5"
            },
            Tips = new() {
                "Combiné avec « Top 5 clients YTD » et « Vieillissement » → vue commerciale complète sur 1 ligne",
                "Pour analyse approfondie, ouvrez 📈 Ventes par produit (sidebar Pilotage)"
            },
            Related = new() { "Tableau de bord", "Ventes par produit", "Rotation des stocks" }
        },
        new HelpEntry
        {
            Title = "Barre d'utilisation du crédit (fiche client)",
            Category = "Ventes",
            Icon = "📊",
            Summary = "Barre de progression colorée sur la fiche client montrant le % d'utilisation de la limite de crédit. Visible uniquement si une limite est configurée.",
            WhatItDoes = new() {
                "Barre de progression dans le panneau STATISTIQUES de la fiche client",
                "Badge statut : OK (vert) / PROCHE LIMITE (orange) / DÉPASSEMENT (rouge)",
                "Affichage : « solde actuel / limite » + pourcentage",
                "**Affichage conditionnel** : panneau caché si pas de limite (clients sans limite restent inchangés)",
                "Mise à jour automatique à l'ouverture de la fiche"
            },
            HowToUse = new() {
                "Définissez une limite de crédit pour le client (Modifier → CreditLimit en $)",
                "Ouvrez la fiche client → la barre apparaît dans les Statistiques",
                "Couleur change automatiquement selon le statut"
            },
            Related = new() { "Clients", "Vérification limite crédit", "Indicateur crédit liste" }
        },
        new HelpEntry
        {
            Title = "Dialog « Ajustement de prix en lot » (UI Phase 154)",
            Category = "Achats",
            Icon = "💲",
            Summary = "Bouton dans la toolbar Produits pour modifier le prix de plusieurs produits en une seule opération via un dialog.",
            WhatItDoes = new() {
                "Bouton « 💲 Ajuster prix en lot » dans la barre d'outils Produits / Services",
                "Dialog avec : Type (% ou $), Cible (vente ou coût), Portée (cocher « TOUS les actifs »), Raison obligatoire",
                "Validation côté UI : raison non vide, montant ≠ 0",
                "Un message indique l'avancement : ⏳ pendant la mise à jour, puis ✓ le nombre de produits modifiés, ou ❌ si la mise à jour a échoué",
                "Auto-close 1.5s après succès",
                "Refresh automatique de la liste produits"
            },
            HowToUse = new() {
                "Ouvrez 📦 Produits / Services dans la sidebar",
                "Cliquez « 💲 Ajuster prix en lot »",
                "Configurez : type %, montant 3 = +3%, cible Prix de vente, cocher « TOUS les actifs »",
                "Saisissez la raison : « Augmentation annuelle 2026 »",
                "Cliquez « ✓ Appliquer »"
            },
            Tips = new() {
                "💡 Pour cibler une liste précise de produits (vs TOUS), utilisez l'API directement avec productIds",
                "💡 La raison est obligatoire pour audit — soyez précis (vous reconstituerez l'historique plus tard)",
                "Chaque ajustement crée une AuditEntry visible dans le module Audit Trail"
            },
            Related = new() { "Inventaire", "Ajustement de prix en lot (API)", "Audit Trail" }
        },
        new HelpEntry
        {
            Title = "Détection des fournisseurs dormants",
            Category = "Pilotage",
            Icon = "💤",
            Summary = "Endpoint pour identifier les fournisseurs actifs qu'on n'a pas utilisés depuis N mois. Aide au nettoyage et à l'évaluation des fournisseurs alternatifs.",
            WhatItDoes = new() {
                "Liste les fournisseurs actifs sans facture (toutes statuts sauf Disputed) depuis ≥ N mois (défaut 6, max 60)",
                "Tri par dépense lifetime décroissante — les fournisseurs stratégiques en premier",
                "Status « Dormant » (avait des factures > N mois) ou « NeverBilled » (jamais facturé)",
                "Compteurs : total fournisseurs actifs, # inactifs, # dormants, # jamais facturés, dépense lifetime à risque",
                "Pour chaque fournisseur : numéro, nom, email, téléphone, dernière facture, jours depuis activité, dépense lifetime, date de création"
            },
            HowToUse = new() {
                "Endpoint API : `GET /api/tenant/vendors/inactive?months=6&top=100`",
                "Personnalisez la période avec `months` (1-60)",
                "Limitez avec `top` (1-500, défaut 100)",
                "Si un fournisseur stratégique est dormant : enquêter (a-t-il fait faillite ? changé de propriétaire ?)",
                "Pour les NeverBilled très anciens : envisager de les archiver"
            },
            Tips = new() {
                "Symétrique de la détection des clients dormants (Phase 144)",
                "Combinez avec Vendor Insights (Phase 102) pour comprendre l'historique du fournisseur",
                "Un fournisseur stratégique dormant = signal d'alerte sur votre supply chain"
            },
            Related = new() { "Fournisseurs", "Vendor Insights", "Segmentation fournisseurs" }
        },
        new HelpEntry
        {
            Title = "Ajustement de prix en lot (produits)",
            Category = "Achats",
            Icon = "💲",
            Summary = "Endpoint pour modifier les prix de plusieurs produits en une opération (augmentation annuelle, escompte saisonnier, mise à jour suite à hausse fournisseur).",
            WhatItDoes = new() {
                "Modes : pourcentage (positif = +%, négatif = -%, max ±100) ou montant fixe (±$)",
                "Cible : prix de vente (SalePrice) ou prix de revient (CostPrice)",
                "Sélection : liste de productIds OU TOUS les produits actifs (avec flag explicite)",
                "Empêche les prix négatifs (clamp à 0)",
                "Audit log automatique par produit dans AuditEntries",
                "Retourne pour chaque produit : SKU, nom, prix avant/après, delta",
                "Retourne le nombre de produits modifiés et le delta total"
            },
            HowToUse = new() {
                "Endpoint API : `POST /api/tenant/products/bulk-price-adjust`",
                "Body : `{ productIds: [...], applyToAllActive: false, adjustmentType: 'percent' | 'fixed', amount: ±N, target: 'sale' | 'cost', reason: 'texte obligatoire' }`",
                "Pour augmentation annuelle générale : applyToAllActive=true, adjustmentType=percent, amount=3 (= +3%), target=sale, reason=« Augmentation annuelle 2026 »",
                "Pour ajuster les coûts suite à hausse fournisseur : productIds=[...], adjustmentType=percent, amount=8, target=cost, reason=« Hausse fournisseur Bell Canada janvier »",
                "Pour escompte saisonnier : productIds=[...], adjustmentType=percent, amount=-15, target=sale, reason=« Promo printemps -15% »"
            },
            Tips = new() {
                "💡 La raison est obligatoire (audit) — soyez précis : ça vous aidera à reconstituer l'historique",
                "💡 Testez d'abord sur 1-2 produits avant un applyToAllActive=true",
                "Chaque ajustement crée une entrée AuditEntry — visible dans le module Audit"
            },
            Related = new() { "Inventaire", "Audit Trail", "Ventes par produit" }
        },
        new HelpEntry
        {
            Title = "Détection des fournisseurs dormants",
            Category = "Automatisation",
            Icon = "📧",
            Summary = "Configurez une boîte IMAP dédiée que CyreNex scanne toutes les 30 minutes pour importer automatiquement les factures fournisseurs en pièce jointe.",
            WhatItDoes = new() {
                "Connexion IMAP (host, port, SSL, username, password chiffré DPAPI)",
                "Filtre par mots-clés sur le sujet (facture, invoice, bill, receipt, reçu par défaut)",
                "Pour chaque PDF/JPG/PNG attaché à un email non-lu : sauvegarde + crée un reçu en attente dans Lecture des reçus (OCR)",
                "Optionnel : marquer comme lu et déplacer dans dossier 'Traité'",
                "Limite 50 messages/scan/compte (sécurité)",
                "Bouton Tester pour valider la connexion sans rien importer"
            },
            HowToUse = new() {
                "Allez dans 🤖 Automatisation → Boîtes courriel scannées",
                "Cliquez ➕ Ajouter, choisissez un préréglage (WHC/Gmail/Outlook 365) ou personnalisez",
                "Saisissez username/password (Gmail : utilisez un mot de passe d'application)",
                "Cochez « Importer les factures fournisseurs depuis la boîte courriel » dans la même page",
                "Validez avec 🔌 Tester puis attendez le prochain cycle (30 min)",
                "Les factures importées apparaissent dans 📸 Lecture des reçus (OCR) au statut « À extraire »"
            },
            Tips = new() {
                "NE RÉUTILISEZ PAS votre boîte personnelle — créez factures@monentreprise.com",
                "Le système ne crée jamais de VendorBill automatiquement — c'est par sécurité contre le spam",
                "Vous validez chaque reçu dans le module 📸 Lecture des reçus (OCR) et le convertissez en VendorBill en un clic"
            },
            Related = new() { "Lecture des reçus (OCR)", "Comptes fournisseurs", "Centre d'automatisation" }
        },
        new HelpEntry
        {
            Title = "Auto-réconciliation Stripe (webhook)",
            Category = "Automatisation",
            Icon = "💳",
            Summary = "Quand un client paie via un payment link Stripe, CyreNex reçoit l'événement, valide la signature, et marque automatiquement la facture comme payée. Aucune saisie manuelle.",
            WhatItDoes = new() {
                "Réception webhook avec signature HMAC-SHA256 vérifiée (TimingAttack-safe)",
                "Un événement Stripe reçu plusieurs fois n'est traité qu'une seule fois (pas de paiement en double)",
                "Lecture metadata.invoice_id du PaymentIntent → match facture",
                "Création automatique d'un InvoicePayment avec méthode CreditCard, référence pi_xxx",
                "Mise à jour du statut de la facture (Envoyée → Partiellement payée → Payée, selon le montant reçu)",
                "Journal de tous les événements reçus avec statut Réconcilié/Ignoré/Échec"
            },
            HowToUse = new() {
                "Module 💳 Auto-réconciliation Stripe",
                "Cliquez 📋 Copier sur l'URL webhook affichée",
                "Stripe dashboard → Developers → Webhooks → Add endpoint → coller cette URL",
                "Sélectionnez les événements payment_intent.succeeded + checkout.session.completed",
                "Stripe affiche un signing secret whsec_... → copier dans CyreNex → 💾 Enregistrer",
                "C'est tout — tout paiement futur est rapproché automatiquement"
            },
            Tips = new() {
                "Le secret est chiffré via Data Protection (DPAPI Windows) avant stockage",
                "Pour tester sans paiement réel : utilisez Stripe CLI 'stripe trigger payment_intent.succeeded'",
                "Si signature échoue : vérifiez que le secret correspond bien à l'endpoint configuré (Stripe en génère un par endpoint)",
                "Le journal indique la cause d'un paiement non rattaché : « facture introuvable » signifie que la page de paiement n'a pas transmis le numéro de la facture"
            },
            Related = new() { "Facturation", "Comptes clients", "Conciliation bancaire" }
        },
        new HelpEntry
        {
            Title = "Module Lecture des reçus (OCR)",
            Category = "Modules sectoriels",
            Icon = "📸",
            Summary = "Reçus importés automatiquement depuis une boîte courriel ou téléversés à la main. Vérifiez-les, puis convertissez-les en facture fournisseur (brouillon).",
            WhatItDoes = new() {
                "Liste master/detail des reçus avec filtre par statut",
                "Affiche les 8 champs extraits par le regex bilingue (fournisseur, date, sous-total, taxes, total, devise, n° facture, confiance)",
                "Bouton 📤 Téléverser… avec FilePicker multi-sélection (PDF/JPG/PNG, max 10 Mo)",
                "Pour chaque reçu : bouton 🔍 Lancer l'extraction (reçu « À extraire ») ou 📄 Convertir en facture fournisseur en brouillon (reçu « Extrait »)",
                "Source 'email' ou 'upload' affichée"
            },
            HowToUse = new() {
                "Pour un téléversement manuel : 📤 Téléverser… → choisir fichier(s)",
                "Pour un import automatique : configurer une boîte courriel scannée et cocher « Importer les factures fournisseurs depuis la boîte courriel » dans le Centre d'automatisation",
                "Une fois le reçu ajouté, cliquez sur la ligne pour voir le détail",
                "Reçu « À extraire » : 🔍 Lancer l'extraction → le logiciel lit le fournisseur, la date et les montants",
                "Reçu « Extrait » : 📄 Convertir en facture fournisseur → choisir le fournisseur → une facture fournisseur en brouillon est créée, déjà remplie"
            },
            Tips = new() {
                "Le regex extracteur est bilingue (« avril » et « april ») et reconnaît 4 formats de date",
                "Si le score de confiance est faible (< 50%), vérifiez manuellement les valeurs avant conversion",
                "Pour des cas complexes, cochez « Enrichir l'OCR de reçus » dans le Centre d'automatisation (IA locale en renfort)"
            },
            Related = new() { "Boîtes courriel scannées", "Fournisseurs", "Comptes fournisseurs" }
        },
        new HelpEntry
        {
            Title = "Champs personnalisés (avancé)",
            Category = "Avancé",
            Icon = "🎨",
            Summary = "Définissez vos propres champs (ex: Numéro RBQ sur Vendor, Type VIP sur Customer) qui apparaissent automatiquement dans les fiches détaillées.",
            WhatItDoes = new() {
                "Module 🎨 Champs personnalisés pour CRUD des définitions",
                "8 entités cibles : Customers, Vendors, Invoices, VendorBills, Projects, Employees, Products, Leads",
                "7 types : Texte, Nombre, Date, Booléen, Choix (liste), URL, Email",
                "Onglet « 🎨 Champs personnalisés » dans la fiche client et la fiche fournisseur",
                "Validation typée à la saisie (number, date, bool, choice in options, email contains @, url valid)",
                "Bouton 💾 Enregistrer les champs (PUT bulk)"
            },
            HowToUse = new() {
                "Module 🎨 Champs personnalisés → ➕ Nouveau champ",
                "Choisir entité cible (ex: Fournisseurs)",
                "Code snake_case (ex: rbq_number) — non modifiable après création",
                "Étiquette affichée (ex: Numéro RBQ)",
                "Type Texte / Choix avec options pipe-separated (ex: VIP|Standard|Bronze)",
                "Cocher Requis si obligatoire, Actif si visible",
                "Le champ apparaît immédiatement dans toutes les fiches du type cible"
            },
            Tips = new() {
                "Ne supprimez pas un champ utilisé — désactivez-le pour préserver l'historique",
                "Le code n'est pas modifiable post-création (changerait l'identifiant des valeurs stockées)",
                "Pour Choix : modifiez les options pour ajouter/retirer mais ne renommez pas (les valeurs deviendraient invalides)"
            }
        },
        new HelpEntry
        {
            Title = "Module Immobilier (UI complète)",
            Category = "Modules sectoriels",
            Icon = "🏘",
            Summary = "Gestion complète de propriétés locatives : propriétés, baux, paiements de loyer, rapports d'occupation et T776.",
            WhatItDoes = new() {
                "4 KPIs : Propriétés actives · Baux actifs · Revenu locatif mensuel · Paiements en retard",
                "4 onglets : Propriétés / Baux / Paiements en retard / Sommaire annuel T776",
                "Bouton ▶ Générer paiements manquants (1 clic pour rattraper plusieurs mois)",
                "Dialog de création Propriété (5 types, prix d'achat, taxes municipales, assurance)",
                "Dialog de création Bail (combo Propriété + combo Locataire Customer + dates + 5 services inclus)"
            },
            HowToUse = new() {
                "1. Module 🏘 Immobilier → ➕ Nouvelle propriété → remplir adresse + détails",
                "2. Créer un Locataire dans Clients (Customer)",
                "3. Module 🏘 → onglet Baux → ➕ Nouveau bail → choisir propriété + locataire + dates + loyer",
                "4. Cliquez ▶ Générer paiements manquants (génère idempotent toutes les périodes du bail)",
                "5. Quand un paiement arrive : enregistrement via API ou auto-match bancaire",
                "6. Onglet Sommaire annuel T776 : génère le calcul fiscal pour la déclaration de revenus"
            },
            Related = new() { "Clients", "Conciliation bancaire", "Auto-match bancaire" }
        },
        new HelpEntry
        {
            Title = "Comptabilité générale",
            Category = "Comptabilité",
            Icon = "▤",
            Summary = "Le grand livre où chaque transaction de votre entreprise est enregistrée selon le principe de la partie double. C'est la base de tous vos états financiers.",
            WhatItDoes = new() {
                "Enregistre toutes les écritures comptables (débit / crédit obligatoirement balancés)",
                "Génère un numéro automatique pour chaque écriture",
                "Affiche les écritures et leur détail ; les écritures de régularisation se demandent à votre comptable (ou au Forgeron)",
                "Contre-vérifie chaque écriture : la somme des débits doit égaler la somme des crédits"
            },
            HowToUse = new() {
                "La majorité des écritures sont créées automatiquement (factures, paiements, paie)",
                "Une écriture dont le total débit ≠ total crédit est refusée par le serveur",
                "Filtrez par compte ou date pour consulter l'historique"
            },
            Tips = new() {
                "Les écritures validées sont historisées : vous ne pouvez pas les modifier après coup, seulement les annuler par contre-passation",
                "Utilisez les commentaires sur chaque ligne pour vous rappeler du contexte"
            },
            Related = new() { "Plan comptable", "Rapports financiers", "Piste de vérification" }
        },
        new HelpEntry
        {
            Title = "Plan comptable",
            Category = "Comptabilité",
            Icon = "≣",
            Summary = "La liste structurée de tous vos comptes (Actif, Passif, Capitaux propres, Revenus, Dépenses). 33 comptes québécois sont pré-remplis pour démarrer rapidement.",
            WhatItDoes = new() {
                "Affiche tous vos comptes par catégorie",
                "Permet de créer/modifier/désactiver des comptes",
                "Exporte le plan comptable en CSV pour partager avec votre comptable",
                "Empêche la suppression d'un compte qui a des transactions"
            },
            HowToUse = new() {
                "Naviguez par catégorie : Actif (1xxx), Passif (2xxx), Capital (3xxx), Revenus (4xxx), Dépenses (5xxx-9xxx)",
                "Pour ajouter un compte : Nouveau → numéro, nom, type, devise, parent (hiérarchie possible)",
                "Désactivez un compte au lieu de le supprimer si vous voulez le masquer dans les nouveaux écritures"
            },
            Tips = new() {
                "La numérotation suit la convention québécoise : 1 = Actif, 2 = Passif, 3 = Capital, 4 = Produits, 5+ = Charges",
                "N'effacez jamais un compte avec des transactions historiques"
            }
        },
        new HelpEntry
        {
            Title = "Conciliation bancaire",
            Category = "Comptabilité",
            Icon = "⚖",
            Summary = "Faites correspondre les transactions de votre relevé bancaire avec vos factures et paiements dans CyreNex. Le module détecte automatiquement les meilleurs matches.",
            WhatItDoes = new() {
                "Importe les relevés CSV de RBC, BMO, TD (auto-détection du format)",
                "Affiche les transactions non-rapprochées d'un côté et les factures/paiements de l'autre",
                "Suggère automatiquement des matches basés sur montant, date et description",
                "Permet la création de règles automatiques (ex: « Si description contient HYDRO → Catégorie Électricité »)"
            },
            HowToUse = new() {
                "Téléchargez le relevé CSV depuis votre site bancaire",
                "Compte bancaire → Importer CSV → glissez le fichier",
                "Le système élimine automatiquement les doublons par référence externe",
                "Pour chaque transaction, cliquez Rapprocher et choisissez la facture ou la dépense correspondante",
                "Utilisez Auto-Match pour appliquer les rapprochements à haute confiance en masse"
            },
            KeyFeatures = new() {
                "Auto-Match intelligent : score de 0 à 1 basé sur 5 critères (montant exact, ±5%, proximité date, nom dans description, premier mot)",
                "Auto-application : les transactions avec un seul candidat ≥ 0.85 sont rapprochées automatiquement",
                "Règles personnalisables : créez vos propres motifs de catégorisation"
            },
            Related = new() { "Flux bancaires", "Comptes clients", "Comptes fournisseurs" }
        },
        new HelpEntry
        {
            Title = "Trésorerie",
            Category = "Comptabilité",
            Icon = "◈",
            Summary = "Voyez d'où vient et où va votre argent mois par mois. Comprenez votre santé financière en un coup d'œil.",
            WhatItDoes = new() {
                "Calcule le flux de trésorerie (cash flow) : entrées - sorties par mois",
                "Sépare en activités : opérations, investissement, financement",
                "Affiche le solde courant de tous vos comptes bancaires",
                "Projette les flux futurs basés sur factures à payer/recevoir"
            },
            Tips = new() {
                "Un cash flow positif est plus important qu'un bénéfice : on peut être profitable et manquer de liquidités",
                "Surveillez les mois où le cash flow devient négatif → besoin de marge de crédit ou de relance des factures"
            }
        },
        new HelpEntry
        {
            Title = "Comptes clients (AR)",
            Category = "Comptabilité",
            Icon = "↘",
            Summary = "L'argent que vos clients vous doivent. Suivez les factures impayées et émettez des relances.",
            WhatItDoes = new() {
                "Liste toutes les factures clients ouvertes (envoyées, en retard, partiellement payées)",
                "Affiche les soldes par client et par âge (0-30j, 31-60j, 61-90j, 90+)",
                "Permet d'envoyer des relances par email ou SMS",
                "Calcule l'âge moyen des comptes recevables (DSO)"
            },
            HowToUse = new() {
                "Allez dans Comptes clients pour voir les soldes par client",
                "Pour chaque client, vous voyez le total dû et la facture la plus ancienne",
                "Cliquez Relancer pour envoyer un courriel automatique",
                "Utilisez Bulk Reminders pour relancer plusieurs factures à la fois"
            },
            Tips = new() {
                "Une facture est « En retard » dès le lendemain de sa date d'échéance",
                "L'âge moyen idéal est < 30 jours. Au-delà de 60, agissez vite."
            },
            Related = new() { "Facturation", "Vieillissement clients", "Statements" }
        },
        new HelpEntry
        {
            Title = "Comptes fournisseurs (AP)",
            Category = "Comptabilité",
            Icon = "↗",
            Summary = "L'argent que vous devez à vos fournisseurs. Planifiez vos paiements pour ne rien oublier.",
            WhatItDoes = new() {
                "Liste toutes les factures fournisseurs en attente de paiement",
                "Affiche 4 cartes statistiques (total dû, factures en retard, à payer cette semaine, fournisseurs distincts)",
                "Permet de marquer plusieurs factures comme payées en une fois",
                "Génère des rapports de vieillissement fournisseurs"
            },
            HowToUse = new() {
                "Importez les factures fournisseurs (PDF ou saisie manuelle)",
                "Approuvez chaque facture avant de pouvoir la payer",
                "Cliquez Payer pour saisir un paiement (chèque, virement, carte)",
                "La facture passe automatiquement à « Payée » quand le total est atteint"
            },
            Related = new() { "Fournisseurs", "Vieillissement fournisseurs", "Paiements" }
        },
        new HelpEntry
        {
            Title = "Immobilisations",
            Category = "Comptabilité",
            Icon = "▦",
            Summary = "Vos actifs durables (équipement, véhicules, ordinateurs) avec calcul automatique de l'amortissement selon les règles québécoises.",
            WhatItDoes = new() {
                "Enregistre chaque actif avec coût d'acquisition, durée de vie, valeur résiduelle",
                "Calcule l'amortissement linéaire ou dégressif",
                "Applique la règle du 50% l'année d'acquisition (CRA/Revenu Québec)",
                "Suit la valeur comptable nette (VCN) à tout moment"
            },
            Tips = new() {
                "Les méthodes courantes : Linéaire (constante chaque année) ou Dégressive (plus rapide les premières années)",
                "Conservez les preuves d'achat — elles sont demandées en cas de vérification fiscale"
            }
        },
        new HelpEntry
        {
            Title = "Amortissement",
            Category = "Comptabilité",
            Icon = "▼",
            Summary = "Lance automatiquement les écritures d'amortissement mensuelles pour vos immobilisations.",
            WhatItDoes = new() {
                "Calcule l'amortissement de chaque actif pour le mois donné",
                "Crée une écriture comptable automatique : DT Charge d'amortissement / CT Amortissement cumulé",
                "Évite les doubles écritures (idempotent par mois)"
            }
        },
        new HelpEntry
        {
            Title = "Flux bancaires",
            Category = "Comptabilité",
            Icon = "↺",
            Summary = "Liste de vos flux bancaires. La connexion directe aux banques (Plaid/Flinks) n'existe pas encore : importez vos relevés en fichier.",
            WhatItDoes = new() {
                "Liste les flux bancaires configurés et leur dernière synchronisation",
                "Affiche les erreurs de connexion",
                "Permet de désactiver/réactiver un flux"
            },
            Tips = new() {
                "La connexion directe aux banques n'est pas offerte : utilisez l'import de relevés (fichier CSV)"
            }
        },
        new HelpEntry
        {
            Title = "Piste de vérification",
            Category = "Comptabilité",
            Icon = "🔍",
            Summary = "Trace toutes les modifications dans le système : qui, quoi, quand. Indispensable pour la conformité et les vérifications.",
            WhatItDoes = new() {
                "Enregistre chaque création, modification, suppression d'entité",
                "Capture l'utilisateur, l'adresse IP, la description",
                "Affiche les valeurs avant/après pour les modifications"
            },
            Tips = new() {
                "Le journal ne peut être ni modifié ni effacé (read-only après écriture)",
                "Utilisez-le pour répondre aux questions de votre comptable ou de l'ARQ/ARC"
            }
        },
        new HelpEntry
        {
            Title = "Clients",
            Category = "Ventes",
            Icon = "👥",
            Summary = "Le carnet d'adresses de vos clients avec historique d'achat, soldes et coordonnées de facturation.",
            WhatItDoes = new() {
                "Stocke nom, adresse, courriel, téléphone, NEQ, GST/QST si applicable",
                "Calcule automatiquement le crédit accordé et le solde dû",
                "Permet de définir les conditions de paiement (Net 15, Net 30, etc.)",
                "Liens vers projets, factures et soumissions du client"
            },
            HowToUse = new() {
                "Nouveau → remplir nom (obligatoire), courriel (pour envoi de factures), conditions de paiement",
                "Le numéro client est généré automatiquement (ex: C-001) ou personnalisable",
                "Cliquez sur un client pour voir son tableau de bord 360° (factures, paiements, projets)"
            },
            Tips = new() {
                "Activez l'envoi automatique de factures par courriel : configurez l'adresse dans la fiche client",
                "Utilisez les Champs personnalisés pour ajouter vos propres données (ex: Type de client VIP/Standard)"
            },
            Related = new() { "Facturation", "Soumissions", "CRM", "Vue client 360°" }
        },
        new HelpEntry
        {
            Title = "Facturation",
            Category = "Ventes",
            Icon = "🧾",
            Summary = "Le cœur de vos revenus : créez, envoyez et suivez les factures clients. Calcul automatique TPS/TVQ.",
            WhatItDoes = new() {
                "Crée de vraies factures commerciales : nº de commande du client, nº de soumission, vendeur, date de livraison, mode d'expédition, adresse de livraison",
                "Chaque ligne a son nº d'article, sa description et des détails sur plusieurs lignes, sa quantité, son prix unitaire OU un prix total (forfait) pour la quantité, sa remise en $ ou en %",
                "Titres de section pour regrouper les lignes, frais (livraison, déplacement) et lignes non taxables",
                "Calcule automatiquement TPS (5%) et TVQ (9.975%) selon les paramètres entreprise",
                "Génère un PDF professionnel avec votre logo et vos couleurs",
                "Affiche les paiements reçus et le solde à payer",
                "Envoie le PDF par courriel directement au client",
                "Suit les paiements partiels et complets (statut Sent → PartiallyPaid → Paid)"
            },
            HowToUse = new() {
                "Nouvelle facture → choisir client (son adresse de livraison habituelle est proposée) → remplir les références → ajouter les lignes (+ Ligne, + Titre de section, + Frais)",
                "Sur chaque ligne, choisissez « Prix unitaire » ou « Prix total » ; décochez « Taxable » pour une ligne sans taxes",
                "Vérifiez les taxes appliquées : par défaut TPS+TVQ selon votre profil",
                "Sauvegarder en Brouillon ou Envoyer (génère PDF + email)",
                "Pour enregistrer un paiement : ouvrez la facture → bouton Paiement → montant et méthode"
            },
            KeyFeatures = new() {
                "Multi-devises : facturez en CAD, USD, EUR, GBP, MXN avec taux historiques",
                "Liens Stripe : générez un lien de paiement en ligne en un clic",
                "Notes de crédit pour annuler ou rembourser partiellement",
                "Factures récurrentes pour les clients abonnés"
            },
            Related = new() { "Clients", "Facturation récurrente", "Soumissions", "Notes de crédit" }
        },
        new HelpEntry
        {
            Title = "Soumissions (Devis)",
            Category = "Ventes",
            Icon = "📝",
            Summary = "Préparez des estimations professionnelles pour vos clients potentiels. Convertissez en facture en un clic une fois acceptées.",
            WhatItDoes = new() {
                "Crée des soumissions au même format que la facture : référence du client, vendeur, livraison prévue, adresse de livraison, articles, détails, forfaits, remises, frais",
                "Génère un PDF avec un bloc d'acceptation à signer par le client",
                "Suit le statut : Brouillon → Envoyée → Acceptée / Refusée / Expirée",
                "Convertit une soumission acceptée en facture, conservant toutes les lignes et les références"
            },
            HowToUse = new() {
                "Nouvelle soumission → client → date validité (30 jours par défaut) → lignes",
                "Envoyez par courriel — le client reçoit un PDF",
                "Quand acceptée, cliquez Convertir en facture",
                "Si expirée, vous pouvez la dupliquer pour en créer une nouvelle"
            }
        },
        new HelpEntry
        {
            Title = "Facturation récurrente",
            Category = "Ventes",
            Icon = "↻",
            Summary = "Créez des modèles de factures qui se génèrent automatiquement chaque mois (ou semaine, ou trimestre).",
            WhatItDoes = new() {
                "Définit un modèle (client + lignes + fréquence)",
                "Génère les factures réelles en un clic ou automatiquement",
                "Suit la prochaine date de génération",
                "Permet de mettre en pause un modèle"
            },
            Tips = new() {
                "Idéal pour : abonnements, contrats d'entretien, retainers, loyers commerciaux",
                "Vérifiez chaque facture générée avant de l'envoyer (les conditions peuvent évoluer)"
            }
        },
        new HelpEntry
        {
            Title = "Abonnements",
            Category = "Ventes",
            Icon = "🔄",
            Summary = "Facturez vos clients à intervalle fixe : une facture est créée toute seule à chaque échéance, avec le numéro officiel et les taxes de votre profil.",
            WhatItDoes = new() {
                "Chaque abonnement a un client, un prix PAR MOIS et un cycle (mensuel, trimestriel, annuel…) : la facture vaut prix × mois du cycle, avant taxes",
                "À la date de prochaine facturation, le serveur crée la facture (vérification toutes les 12 heures), la finalise, l'inscrit au grand livre et l'envoie par courriel avec son PDF si « Envoi auto » est coché et que le client a un courriel ; sinon elle reste en brouillon",
                "Pause (rien n'est facturé pendant la pause), reprise, annulation définitive avec motif, date de fin automatique",
                "Changement de prix avec prorata facultatif : l'ajustement des jours restants s'ajoute à la prochaine facture",
                "« Facturer maintenant » crée tout de suite la facture de la période en cours ; « Facturer les échéances » lance le passage du serveur à la demande",
                "Indicateurs : MRR, ARR, factures à venir dans 30 jours, retards ; historique des factures de chaque abonnement avec PDF, statut et courriel",
                "Aucun prélèvement ni paiement en ligne : le client règle la facture qu'il reçoit comme toute autre facture",
                "Un retard de plus de 35 jours n'est plus facturé automatiquement : l'abonnement reste en rouge, à vérifier puis à facturer avec « Facturer maintenant »"
            }
        },
        new HelpEntry
        {
            Title = "Point de vente (POS)",
            Category = "Ventes",
            Icon = "🏪",
            Summary = "Caisse pour la vente au comptoir : ticket, taxes, paiement, monnaie à rendre, reçu PDF et annulation le jour même.",
            WhatItDoes = new() {
                "Construit un ticket avec des produits (liste ou SKU tapé/scanné) et des articles divers",
                "Calcule la TPS et la TVQ avec les taux du profil de l'entreprise (aucune taxe si non inscrite)",
                "Accepte comptant (avec monnaie à rendre), débit, crédit et chèque : CyreNex n'est relié à aucun terminal de paiement, le caissier confirme le paiement carte",
                "Décrémente le stock des produits suivis et le remet à l'annulation",
                "Crée une facture réglée par vente (grand livre, déclaration TPS/TVQ) dont le PDF sert de reçu",
                "Annule une vente le jour même : stock remis, facture annulée, écriture retirée"
            }
        },
        new HelpEntry
        {
            Title = "E-commerce",
            Category = "Ventes",
            Icon = "🛒",
            Summary = "Importez vos commandes de Shopify, WooCommerce, Stripe ou Square : CyreNex crée les clients et les factures.",
            WhatItDoes = new() {
                "Connecte une boutique avec un jeton en lecture seule (chiffré, jamais réaffiché) et teste la connexion",
                "Importe les commandes (lignes, livraison, taxes de la plateforme) toutes les 1 à 24 heures ou sur demande",
                "Crée les clients manquants sans doublon et une facture par commande ; une commande payée donne une facture payée avec son écriture comptable",
                "Journal de chaque synchronisation avec ses avertissements (taxes hors Québec, écarts de total, remboursements à traiter)",
                "Ne modifie rien sur la plateforme et ne touche pas au stock"
            }
        },
        new HelpEntry
        {
            Title = "Expédition",
            Category = "Ventes",
            Icon = "📦",
            Summary = "Calcul de tarifs et impression d'étiquettes via Postes Canada, UPS, FedEx, Purolator.",
            WhatItDoes = new() {
                "Génère un numéro de suivi pour chaque expédition",
                "Calcule les frais selon poids et destination",
                "Imprime l'étiquette PDF",
                "Lie l'expédition à une facture"
            }
        },
        new HelpEntry
        {
            Title = "Facturation électronique",
            Category = "Ventes",
            Icon = "⚡",
            Summary = "Envoi conforme aux normes québécoises (TPZ-1015.R). Préparation pour la facturation électronique obligatoire.",
            WhatItDoes = new() {
                "Génère un fichier XML conforme au format Revenu Québec",
                "Conserve les preuves d'envoi pour audit",
                "Compatible avec les futurs portails gouvernementaux"
            }
        },
        new HelpEntry
        {
            Title = "Fournisseurs",
            Category = "Achats",
            Icon = "🏢",
            Summary = "Carnet d'adresses de vos fournisseurs avec coordonnées, historique d'achats et conditions de paiement.",
            WhatItDoes = new() {
                "Stocke nom, adresse, courriel, NEQ, taxes (GST/QST)",
                "Suit les soldes dûs par fournisseur",
                "Permet l'import de factures PDF/CSV",
                "Affiche un tableau de bord 360° par fournisseur"
            }
        },
        new HelpEntry
        {
            Title = "Bons de commande",
            Category = "Achats",
            Icon = "📋",
            Summary = "Créez et envoyez des bons de commande à vos fournisseurs avec PDF professionnel.",
            WhatItDoes = new() {
                "Crée des bons de commande au même format que la facture : nº de soumission du fournisseur, acheteur, mode d'expédition, adresse de livraison, conditions",
                "Génère un PDF et l'envoie par courriel au fournisseur (depuis le bon ou depuis la fiche fournisseur)",
                "Suit la quantité reçue par ligne (réception partielle possible)",
                "Convertit le bon de commande en facture fournisseur après réception"
            }
        },
        new HelpEntry
        {
            Title = "Inventaire",
            Category = "Achats",
            Icon = "📦",
            Summary = "Suivez vos produits, quantités en stock, seuils de réapprovisionnement.",
            WhatItDoes = new() {
                "Catalogue produit avec SKU, nom, prix de vente, prix de revient",
                "Suit la quantité en main en temps réel (factures vendent, réceptions ajoutent)",
                "Alertes Low Stock quand quantité < seuil de réappro",
                "Ajustements manuels (perte, casse, inventaire physique)"
            },
            Related = new() { "Bons de commande", "Fabrication", "Point de vente" }
        },
        new HelpEntry
        {
            Title = "Fabrication (BOM)",
            Category = "Achats",
            Icon = "🏭",
            Summary = "Pour les manufacturiers : nomenclatures (Bill of Materials) avec composants et main-d'œuvre.",
            WhatItDoes = new() {
                "Définit qu'un produit fini est composé de X composants en quantités Y",
                "Inclut le coût de la main-d'œuvre (heures × taux)",
                "Calcule le coût de revient total automatiquement",
                "Soustrait les composants du stock lors d'une fabrication"
            }
        },
        new HelpEntry
        {
            Title = "Taxes de vente",
            Category = "Fiscalité",
            Icon = "%",
            Summary = "Configuration des codes de taxes (TPS, TVQ, TVH, exonéré, hors-Canada). Activez ce qui s'applique à votre entreprise.",
            WhatItDoes = new() {
                "Liste les codes de taxes disponibles",
                "Active/désactive chaque code",
                "Permet de définir un code par défaut",
                "Gère les juridictions (Québec, Ontario, autres provinces, USA, international)"
            },
            Tips = new() {
                "TPS = 5% partout au Canada (sauf provinces avec TVH)",
                "TVQ Québec = 9.975%",
                "TVH Ontario = 13%, Maritimes = 15%"
            }
        },
        new HelpEntry
        {
            Title = "Rapports fiscaux",
            Category = "Fiscalité",
            Icon = "📊",
            Summary = "Préparation des déclarations TPS/TVQ trimestrielles ou annuelles. Calcul de la taxe nette à remettre.",
            WhatItDoes = new() {
                "Calcule TPS collectée vs payée → différence à remettre",
                "Calcule TVQ collectée vs payée → différence à remettre",
                "Détaille par période (mensuel, trimestriel, annuel)",
                "Exporte en Excel pour transmission à votre comptable"
            },
            Tips = new() {
                "Date limite trimestrielle : 1 mois après fin de période",
                "Conservez tous vos documents 6 ans (exigence ARC/ARQ)"
            }
        },
        new HelpEntry
        {
            Title = "Multi-devises",
            Category = "Fiscalité",
            Icon = "$",
            Summary = "Facturez en CAD, USD, EUR, GBP ou MXN. Taux de change historiques conservés pour conformité.",
            WhatItDoes = new() {
                "Stocke les taux de change quotidiens (Bank of Canada par défaut)",
                "Convertit automatiquement à la date de la transaction",
                "Affiche les rapports en CAD ou en devise originale",
                "Calcule les gains/pertes de change"
            }
        },
        new HelpEntry
        {
            Title = "Multi-entreprises",
            Category = "Fiscalité",
            Icon = "🏛",
            Summary = "Gérez plusieurs entreprises sous le même compte. Chaque entreprise a sa propre comptabilité, ses clients, ses factures.",
            WhatItDoes = new() {
                "Crée plusieurs entreprises avec leurs propres NEQ et données",
                "Bascule entre entreprises en un clic",
                "Sépare les rapports financiers par entreprise",
                "Facture la même clientèle depuis l'une ou l'autre selon le contexte"
            }
        },
        new HelpEntry
        {
            Title = "Paie",
            Category = "Paie & RH",
            Icon = "💰",
            Summary = "Génération automatique des paies avec calcul RRQ, AE, RQAP, impôt fédéral et provincial selon les taux 2026.",
            WhatItDoes = new() {
                "Calcule la paie brute (régulier + supplémentaire + bonus)",
                "Déduit RRQ (6.30%), AE (1.30% Québec), RQAP (0.430%) — taux 2026",
                "Calcule l'impôt fédéral et provincial selon tables 2026",
                "Génère le talon de paie PDF",
                "Crée l'écriture comptable automatique"
            },
            Tips = new() {
                "Les taux changent chaque année — vérifiez les paramètres en début d'année",
                "Pour les nouveaux employés, faites valider TD1 fédéral et TP-1015.3 provincial"
            }
        },
        new HelpEntry
        {
            Title = "Suivi du temps",
            Category = "Paie & RH",
            Icon = "⏱",
            Summary = "Vos employés saisissent leurs heures travaillées. Liez aux projets et clients pour facturation.",
            WhatItDoes = new() {
                "Saisie d'heures par jour/projet/client",
                "Calcul automatique du montant facturable (heures × taux)",
                "Conversion des heures en lignes de facture",
                "Rapports d'utilisation par employé/projet"
            }
        },
        new HelpEntry
        {
            Title = "Ressources humaines",
            Category = "Paie & RH",
            Icon = "👤",
            Summary = "Le dossier complet de chaque employé : coordonnées, NAS, paie, contrat, urgence.",
            WhatItDoes = new() {
                "Stocke nom, NAS (chiffré), date d'embauche, position, département",
                "Coordonnées bancaires pour dépôt direct",
                "Adresse, contact d'urgence",
                "Historique des paies, vacances, évaluations"
            }
        },
        new HelpEntry
        {
            Title = "Vacances et congés",
            Category = "Paie & RH",
            Icon = "🏖",
            Summary = "Workflow d'approbation pour les demandes de vacances, congés maladie, congés sans solde.",
            WhatItDoes = new() {
                "Employé soumet une demande (dates + raison)",
                "Manager reçoit notification, approuve ou refuse",
                "Solde de vacances mis à jour automatiquement",
                "Calendrier d'équipe affiche les absences"
            }
        },
        new HelpEntry
        {
            Title = "Évaluations",
            Category = "Paie & RH",
            Icon = "⭐",
            Summary = "Évaluations de performance avec 5 niveaux : forces, à améliorer, objectifs, commentaires manager + employé.",
            WhatItDoes = new() {
                "Crée une évaluation pour un employé sur une période",
                "Saisit les forces et axes d'amélioration",
                "Définit les objectifs pour la prochaine période",
                "Permet le commentaire de l'employé sur l'évaluation"
            }
        },
        new HelpEntry
        {
            Title = "Comptabilité par projet",
            Category = "Projets",
            Icon = "📁",
            Summary = "Suivez les revenus, coûts et marges de chaque projet. Comparez budget vs réel.",
            WhatItDoes = new() {
                "Définit un projet avec budget initial, dates, client",
                "Lie chaque facture, dépense, heure travaillée au projet",
                "Calcule la rentabilité en temps réel",
                "Alerte quand un projet dépasse 80% du budget"
            }
        },
        new HelpEntry
        {
            Title = "Coût par projet",
            Category = "Projets",
            Icon = "🎯",
            Summary = "Décomposition fine des coûts d'un projet : main-d'œuvre, matériel, frais généraux.",
            WhatItDoes = new() {
                "Sépare les coûts par catégorie",
                "Compare au budget par catégorie",
                "Identifie les dérapages",
                "Sert à tarifer les projets futurs"
            }
        },
        new HelpEntry
        {
            Title = "Gestion des dépenses",
            Category = "Projets",
            Icon = "💳",
            Summary = "Saisie de dépenses (essence, repas, abonnements…) avec TPS/TVQ, reçu joint et écriture automatique au grand livre.",
            WhatItDoes = new() {
                "Saisie rapide (description, montant, TPS, TVQ) ou fenêtre détaillée : catégorie, compte de dépense, fournisseur, projet, mode de paiement, compte « payé depuis »",
                "Calcule la TPS et la TVQ avec les taux du profil de l'entreprise (modifiables)",
                "Chaque dépense est comptabilisée : débit du compte de dépense et des taxes récupérables (2110, 2210), crédit de la banque, de l'encaisse ou de « Dépenses à rembourser »",
                "Modifier ou supprimer une dépense contrepasse son écriture (l'original reste au grand livre)",
                "Joint un reçu (PDF ou photo, 10 Mo) conservé sur le serveur ; ouverture et remplacement depuis la dépense",
                "Marque une dépense payée personnellement : la dette envers la personne est inscrite au compte 2360"
            },
            Tips = new() {
                "Un achat déjà importé du relevé bancaire se catégorise dans Banque : le saisir aussi ici le compterait deux fois",
                "Seul le dollar canadien est comptabilisé ; une dépense en devise étrangère est enregistrée mais signalée « non comptabilisée »",
                "Si un compte manque au plan comptable (6700 Voyages, 6710 Repas, 6800 Assurances, 6900 Équipement, 2360), la fenêtre dit où la dépense ira ; créez le compte pour un suivi plus précis",
                "Pas encore : approbation par un superviseur, remboursement automatique, limite de 50 % des repas, lecture automatique du reçu (voir Lecture des reçus)",
                "Les écritures sont au grand livre ; l'état des résultats simplifié du module Rapports financiers ne les additionne pas encore"
            }
        },
        new HelpEntry
        {
            Title = "Courriel",
            Category = "Communications",
            Icon = "✉",
            Summary = "Client courriel intégré avec IMAP/SMTP. Compatible Gmail, Outlook 365, WHC.",
            WhatItDoes = new() {
                "Configure votre compte courriel (IMAP entrant + SMTP sortant)",
                "Reçoit et envoie des emails depuis CyreNex",
                "Sauvegarde les pièces jointes dans la fiche client",
                "Mots de passe chiffrés avec DPAPI Windows"
            },
            Tips = new() {
                "Pour Gmail, utilisez un mot de passe d'application (pas votre mot de passe principal)",
                "Pour Outlook 365, activez SMTP authentifié dans le panneau d'admin"
            }
        },
        new HelpEntry
        {
            Title = "Calendrier",
            Category = "Communications",
            Icon = "📅",
            Summary = "Vue mensuelle interactive de vos rendez-vous, échéances, événements importants.",
            WhatItDoes = new() {
                "Affiche un mois complet avec événements colorés",
                "Crée un événement (titre, lieu, participants, couleur)",
                "Lie à un client ou projet",
                "Synchronisation Google/Outlook (post-launch)"
            }
        },
        new HelpEntry
        {
            Title = "Tâches",
            Category = "Communications",
            Icon = "✓",
            Summary = "Liste de tâches avec priorité, dates d'échéance, assignations. Comme un mini Trello intégré.",
            WhatItDoes = new() {
                "Crée des tâches avec titre, description, priorité (Basse/Moyenne/Haute/Urgente)",
                "Assigne à un employé",
                "Date d'échéance avec notifications",
                "Lien optionnel à un client ou fournisseur"
            }
        },
        new HelpEntry
        {
            Title = "Contacts",
            Category = "Communications",
            Icon = "📇",
            Summary = "Vue unifiée de tous vos contacts : clients, fournisseurs, leads, employés. Recherche globale.",
            WhatItDoes = new() {
                "Combine clients + fournisseurs + leads dans une liste unique",
                "Recherche par nom, email, téléphone",
                "Affiche le type (client/fournisseur/lead/employé)",
                "Clic ouvre la fiche complète"
            }
        },
        new HelpEntry
        {
            Title = "Téléphonie VoIP",
            Category = "Communications",
            Icon = "📞",
            Summary = "Appels téléphoniques intégrés via Twilio ou TextNow. Enregistrement avec NAudio.",
            WhatItDoes = new() {
                "Composer un numéro depuis l'interface",
                "Enregistrement automatique des appels (avec consentement)",
                "Lie l'appel à un client",
                "Historique complet des appels"
            },
            Tips = new() {
                "Twilio : ~1 cent par minute, fiable, légal",
                "Vérifiez les obligations de consentement à l'enregistrement (Loi 25)"
            }
        },
        new HelpEntry
        {
            Title = "SMS",
            Category = "Communications",
            Icon = "💬",
            Summary = "Envoi de textos à vos clients par la passerelle courriel gratuite de leur opérateur (indiquez l'opérateur dans la fiche client). Sans accusé de livraison ; voip.ms (numéro dédié) viendra plus tard.",
            WhatItDoes = new() {
                "Envoie un texto à un client ou à un groupe de clients (plafond quotidien)",
                "Gabarits avec variables {{customerName}}, {{invoiceNumber}}, {{amountDue}}",
                "Journal : Envoyé ou Échec avec la raison, bouton Réessayer",
                "Respecte le désabonnement du client (loi canadienne anti-pourriel)"
            }
        },
        new HelpEntry
        {
            Title = "CRM",
            Category = "CRM & Marketing",
            Icon = "♥",
            Summary = "Gérez vos prospects (leads) du premier contact à la conversion en client.",
            WhatItDoes = new() {
                "Crée des leads avec source (web, référence, salon, etc.)",
                "Assigne à un commercial",
                "Suit l'étape : New → Contacted → Qualified → Won / Lost",
                "Convertit un lead Won en client en un clic"
            },
            Tips = new() {
                "Saisissez la valeur estimée pour calculer le pipeline en $",
                "Utilisez les notes pour documenter les conversations"
            }
        },
        new HelpEntry
        {
            Title = "Marketing courriel",
            Category = "CRM & Marketing",
            Icon = "📣",
            Summary = "Campagnes courriel avec budget vs coût réel. Suivi des résultats.",
            WhatItDoes = new() {
                "Crée une campagne (nom, budget, propriétaire)",
                "Saisit le coût réel après la campagne",
                "Mesure le ROI",
                "Liens optionnels vers leads générés"
            }
        },
        new HelpEntry
        {
            Title = "Signatures électroniques",
            Category = "CRM & Marketing",
            Icon = "✍",
            Summary = "Faites signer des documents (contrats, soumissions, autorisations) en ligne, légalement.",
            WhatItDoes = new() {
                "Envoie un PDF avec demande de signature",
                "Le destinataire signe avec souris ou tactile",
                "Étapes : En attente → Envoyé → Signé",
                "Capture l'IP et la date pour valeur légale"
            }
        },
        new HelpEntry
        {
            Title = "Budgets",
            Category = "Pilotage",
            Icon = "📈",
            Summary = "Définissez un budget annuel par compte/mois. Comparez au réel à tout moment.",
            WhatItDoes = new() {
                "Crée un budget par année + mois + compte",
                "Affiche le tableau Budget vs Réel mensuel",
                "Calcule l'écart en $ et %",
                "Alerte sur les dépassements"
            }
        },
        new HelpEntry
        {
            Title = "Prévisions",
            Category = "Pilotage",
            Icon = "🔮",
            Summary = "Projection des revenus et dépenses des prochains mois basée sur les tendances.",
            WhatItDoes = new() {
                "Calcule la moyenne des 6 derniers mois",
                "Projette les 3 prochains mois",
                "Inclut les factures récurrentes connues",
                "Permet d'ajuster les hypothèses"
            }
        },
        new HelpEntry
        {
            Title = "Rapports financiers",
            Category = "Pilotage",
            Icon = "📑",
            Summary = "Les 3 grands rapports : État des résultats (P&L), Bilan, Flux de trésorerie. Exportables PDF/Excel.",
            WhatItDoes = new() {
                "État des résultats : revenus - dépenses = bénéfice",
                "Bilan : Actif = Passif + Capital à une date donnée",
                "Cash flow : entrées et sorties par activité",
                "Comparatif période précédente"
            },
            Tips = new() {
                "Pour vos impôts : générez un État des résultats annuel à transmettre à votre comptable",
                "Pour vos demandes de prêts : la banque demande Bilan + États des 3 dernières années"
            }
        },
        new HelpEntry
        {
            Title = "Tableau de bord BI",
            Category = "Pilotage",
            Icon = "🎛",
            Summary = "8 KPIs en un coup d'œil : revenus mois, dépenses, profit, factures impayées, top clients, vieillissement.",
            WhatItDoes = new() {
                "Affiche les revenus du mois courant et leur évolution",
                "Top 5 clients par revenus",
                "Factures en retard (montants + nombre)",
                "Cash flow YTD",
                "Tendance mensuelle sur 12 mois"
            },
            Tips = new() {
                "Consultez ce tableau chaque matin pour piloter votre entreprise",
                "Si un KPI est rouge, cliquez pour drill-down"
            }
        },
        new HelpEntry
        {
            Title = "API & Webhooks",
            Category = "Pilotage",
            Icon = "🔌",
            Summary = "Intégrez CyreNex avec d'autres systèmes. Les webhooks sortants sont configurables ; vérifiez la livraison avec le test en un clic.",
            WhatItDoes = new() {
                "Génère des clés API (préfixe ftk_) pour vos applications",
                "Webhooks : configurez un URL qui reçoit les événements (facture créée, paiement reçu, etc.)",
                "Test en un clic pour vérifier la livraison",
                "Logs de chaque appel pour débogage"
            }
        },
        new HelpEntry
        {
            Title = "Gestion des services",
            Category = "Services terrain",
            Icon = "🔧",
            Summary = "Tickets de service pour le bureau ou à distance. Idéal pour informaticiens, plombiers, électriciens.",
            WhatItDoes = new() {
                "Crée un ticket avec client, problème, priorité",
                "Assigne à un technicien",
                "Suit le temps passé et les pièces utilisées",
                "Calcule le total à facturer (main-d'œuvre + pièces)",
                "Convertit le ticket en facture une fois résolu"
            }
        },
        new HelpEntry
        {
            Title = "Services terrain",
            Category = "Services terrain",
            Icon = "🚚",
            Summary = "Optimisation de tournées pour techniciens en déplacement (post-launch GPS).",
            WhatItDoes = new() {
                "Liste les rendez-vous client par jour/technicien",
                "Carte des interventions",
                "Optimisation de l'ordre des visites",
                "Signature client sur place via mobile"
            }
        },
        new HelpEntry
        {
            Title = "Gestion documentaire",
            Category = "Services terrain",
            Icon = "📂",
            Summary = "Stockez tous vos documents (PDF, photos, contrats) liés aux clients, fournisseurs, projets.",
            WhatItDoes = new() {
                "Téléverse un fichier (max 50 Mo)",
                "Lie au client/fournisseur/facture/projet",
                "Catégorise (Contrat, Devis, Photo, Reçu, Autre)",
                "Tags pour recherche rapide"
            }
        },
        new HelpEntry
        {
            Title = "Module CCQ (Construction)",
            Category = "Modules sectoriels",
            Icon = "🏗",
            Summary = "Pour les entreprises de construction : gestion des métiers CCQ, heures travaillées, contributions à la Commission.",
            WhatItDoes = new() {
                "Catalogue des métiers CCQ avec taux horaires et contributions",
                "Saisie des heures travaillées par employé / métier / jour",
                "Calcul automatique de la contribution CCQ par employé",
                "Rapport mensuel pour transmission à la CCQ"
            },
            Tips = new() {
                "Vérifiez les taux CCQ courants sur ccq.org",
                "La déclaration mensuelle est obligatoire avant le 15 du mois suivant"
            }
        },
        new HelpEntry
        {
            Title = "Module Restaurant",
            Category = "Modules sectoriels",
            Icon = "🍽",
            Summary = "Plan de salle, prise de commande par table, envoi en cuisine, addition avec TPS/TVQ et pourboire, encaissement et rapport de ventes.",
            WhatItDoes = new() {
                "Plan de salle : tables par section avec leur état (libre, clients assis, commande en cours, servie, attente de paiement, nettoyage) ; ajouter, modifier, asseoir, libérer, archiver une table",
                "Prise de commande : table (ou comptoir), couverts, serveur, lignes tirées des produits du menu ou saisies à la main, cours (entrée, plat, dessert, boisson), modificateurs (sans oignons, bien cuit), rabais",
                "Envoi en cuisine : « Envoyer en cuisine » fait partir les lignes pas encore envoyées ; une ligne partie ne se retire plus (annulez la commande ou ajoutez un rabais). L'écran Cuisine regroupe les plats par cours, avec « Prête » et « Servie ». Aucune imprimante de cuisine n'est reliée : l'écran la remplace",
                "Statuts : Ouverte, En cuisine, Prête, Servie, Fermée (payée) ou Annulée (raison obligatoire)",
                "Addition : sous-total, rabais (avant taxes), TPS et TVQ calculées avec les taux et les numéros du profil d'entreprise, suggestions de pourboire de 15, 18 et 20 % du montant avant taxes, PDF sur le gabarit de l'entreprise",
                "Encaissement (comptant, débit, crédit, autre) : crée la facture réglée, le paiement et l'écriture comptable, retire du stock les produits suivis et met la table en nettoyage. Le pourboire n'est jamais taxé et n'est pas un revenu : il n'entre pas dans la facture",
                "Rapport de ventes par jour : ventes nettes, TPS, TVQ, pourboires, par serveur, par heure (heure du Québec) et par mode de paiement, commandes annulées",
                "Limites : ce module n'est pas un système d'enregistrement des ventes (SEV / MEV-WEB) certifié par Revenu Québec et ne remplace pas l'obligation de facturation des restaurateurs. Aucun terminal de paiement n'est relié : pour une carte, encaissez sur votre terminal puis confirmez à l'écran. Pas de partage d'addition ni de cartes-cadeaux. Si deux postes modifient la même commande en même temps, le dernier enregistrement l'emporte"
            },
            Tips = new() {
                "Pour des taxes justes : cochez « Percevoir la TPS / la TVQ » et saisissez vos numéros dans Paramètres (section « Taxes (Canada) »)",
                "Créez vos plats dans Produits (nom, prix de vente) : ils apparaissent dans la liste de la commande ; créez vos serveurs dans Employés",
                "Pour le détail d'un montant déjà encaissé, ouvrez la facture réglée liée à la commande dans Factures"
            }
        },
        new HelpEntry
        {
            Title = "Module Salon (Coiffure/Esthétique)",
            Category = "Modules sectoriels",
            Icon = "💇",
            Summary = "Pour les salons : services au catalogue, rendez-vous, commissions des employés, fiches clientes.",
            WhatItDoes = new() {
                "Catalogue des services (coupe, coloration, manucure, etc.) avec durée et prix",
                "Calendrier de RDV par employé",
                "Notes confidentielles par cliente (préférences, allergies)",
                "Commission automatique pour l'employé qui rend le service"
            }
        },
        new HelpEntry
        {
            Title = "Module Médical/Dentiste/Optométriste",
            Category = "Modules sectoriels",
            Icon = "⚕",
            Summary = "Pour les professionnels de santé : patients RAMQ, codes d'actes, visites, facturation par payeur.",
            WhatItDoes = new() {
                "Dossier patient RAMQ (séparé des données comptables — Loi 25 + secret professionnel)",
                "Catalogue codes d'actes avec tarifs RAMQ vs privés",
                "Visite : motif, diagnostic, plan, prescriptions, notes privées",
                "Facturation automatique selon le payeur (RAMQ, assurance, patient, CNESST, SAAQ)"
            },
            Tips = new() {
                "Les notes médicales privées ne sont jamais partagées avec le service comptabilité",
                "Conservez les dossiers 10 ans après dernière visite (CMQ)"
            }
        },
        new HelpEntry
        {
            Title = "Module Garderie (RSG Québec)",
            Category = "Modules sectoriels",
            Icon = "👶",
            Summary = "Pour les responsables de service de garde en milieu familial : enfants, présences, Relevé 24.",
            WhatItDoes = new() {
                "Fiche enfant avec parents, NAS (pour Relevé 24), allergies, contacts d'urgence",
                "Saisie quotidienne des présences (arrivée/départ ou absence)",
                "Tarif quotidien 8,95$ par défaut (modifiable)",
                "Sommaire annuel pour Relevé 24 : total jours × tarif par enfant"
            }
        },
        new HelpEntry
        {
            Title = "Module Immobilier",
            Category = "Modules sectoriels",
            Icon = "🏘",
            Summary = "Pour les propriétaires d'immeubles locatifs : propriétés, baux, locataires, paiements de loyer.",
            WhatItDoes = new() {
                "Propriétés : résidentiel/commercial/industriel/mixte/terrain — adresse, unités, taxes municipales, assurance",
                "Baux : locataire (Customer), unité, dates, loyer mensuel, dépôt, services inclus (chauffage, électricité, etc.)",
                "Paiements de loyer mensuels générés automatiquement (idempotent)",
                "Rapports : taux d'occupation, locataires en retard, sommaire annuel pour T776"
            },
            HowToUse = new() {
                "Créez d'abord une Propriété (code auto PROP-001)",
                "Créez un Locataire dans Clients (Customer)",
                "Créez un Bail liant la propriété + l'unité + le locataire",
                "Lancez Generate Missing Payments chaque mois pour créer les paiements dus",
                "Enregistrez chaque paiement reçu (partiel ou complet)",
                "Consultez les rapports d'occupancy et de retards"
            },
            Tips = new() {
                "Le statut Late s'applique automatiquement après la date d'échéance",
                "Pour résilier un bail : action Terminate — les paiements futurs passent à Skipped",
                "Le rapport annuel exporte au format compatible T776 pour la déclaration de revenus"
            }
        },
        new HelpEntry
        {
            Title = "Lecture des reçus (OCR)",
            Category = "Modules sectoriels",
            Icon = "📸",
            Summary = "Photographiez un reçu, le système extrait automatiquement le fournisseur, montant, taxes, numéro.",
            WhatItDoes = new() {
                "Téléverse une image (JPG/PNG) ou PDF (max 10 Mo)",
                "Extracteur regex bilingue détecte : nom du marchand, date (4 formats incluant mois français), TPS/TVQ/HST séparés, sous-total, total",
                "Score de confiance 0-1 pour chaque champ",
                "Conversion en facture fournisseur (VendorBill Draft) en un clic"
            }
        },
        new HelpEntry
        {
            Title = "Suggestions de règles intelligentes",
            Category = "Avancé",
            Icon = "🧠",
            Summary = "Le système analyse 180 jours de transactions bancaires et propose automatiquement des règles de catégorisation.",
            WhatItDoes = new() {
                "Analyse les transactions sans mémo et non-rapprochées",
                "Détecte les motifs récurrents (préfixes communs)",
                "Suggère un mémo et une règle si ≥ 3 transactions partagent un préfixe",
                "Score de confiance 0.3-1.0"
            },
            Tips = new() {
                "Plus vous avez de transactions, meilleures sont les suggestions",
                "Acceptez seulement les règles à confiance ≥ 0.7 pour éviter les faux positifs"
            }
        },
        new HelpEntry
        {
            Title = "Suggestions de fournisseurs",
            Category = "Avancé",
            Icon = "🏷",
            Summary = "Détecte les fournisseurs récurrents qui n'existent pas encore dans votre carnet et suggère leur création.",
            WhatItDoes = new() {
                "Analyse les retraits bancaires des 180 derniers jours",
                "Détecte les motifs récurrents (≥ 3 transactions)",
                "Calcule le coefficient de variation : si < 15%, marqué 'Likely Recurring' (ex: loyer, abonnement fixe)",
                "Suggère le nom et fournit total dépensé + dates first/last"
            }
        },
        new HelpEntry
        {
            Title = "Portail client",
            Category = "Avancé",
            Icon = "🔐",
            Summary = "Donnez à vos clients un accès web sécurisé pour consulter leurs factures et soldes, sans mot de passe.",
            WhatItDoes = new() {
                "Génère un lien magique unique par client (ftp_xxx, expirable)",
                "URL : https://www.portail-comptable.example/portail?t=ftp_xxx",
                "Le client voit ses factures, soldes, factures en retard",
                "Aucun mot de passe à gérer côté client",
                "Révocation immédiate possible"
            },
            Tips = new() {
                "Le plaintext du token n'est affiché qu'une seule fois (à la création) — copiez-le immédiatement",
                "Expiration par défaut 90 jours, ajustable"
            }
        },
        new HelpEntry
        {
            Title = "Comparaison de périodes",
            Category = "Avancé",
            Icon = "📅",
            Summary = "Comparez 2 périodes arbitraires : Mai vs Avril, Q3 2026 vs Q3 2025, semaine A vs semaine B.",
            WhatItDoes = new() {
                "9 KPIs avec deltas $ et % : Revenus, Dépenses, Profit, Nb factures, Clients uniques, Facture moyenne",
                "Taux de collecte (% du facturé qui a été payé)",
                "Plus flexible que le YoY (qui est limité à YTD vs même période l'an passé)"
            }
        },
        new HelpEntry
        {
            Title = "Auto-Match bancaire intelligent",
            Category = "Avancé",
            Icon = "🎯",
            Summary = "Le système score chaque correspondance possible et applique automatiquement les rapprochements à haute confiance.",
            WhatItDoes = new() {
                "Score de 0 à 1 basé sur 5 critères : montant exact (+0.50), montant ±5% (+0.25), date ≤7j (+0.20), nom partie en sous-chaîne (+0.20), match premier mot (+0.10)",
                "Top 3 candidats par transaction",
                "Auto-Apply : applique les transactions avec un seul candidat ≥ 0.85 en un clic",
                "Met à jour automatiquement Invoice.Status (Sent → PartiallyPaid → Paid)"
            },
            Tips = new() {
                "Commencez avec un seuil de 0.95 pour être très conservateur",
                "Réduisez à 0.85 quand vous êtes confiant dans la qualité de vos données"
            }
        },
        new HelpEntry
        {
            Title = "Champs personnalisés",
            Category = "Avancé",
            Icon = "🎨",
            Summary = "Créez vos propres champs sur 8 entités cibles (Clients, Fournisseurs, Factures, etc.). 7 types disponibles.",
            WhatItDoes = new() {
                "Définissez un champ personnalisé par tenant (code unique, label, type)",
                "7 types : Texte, Nombre, Date, Booléen, Choix (liste), URL, Email",
                "Validation automatique selon le type",
                "Champs requis ou optionnels",
                "Ordre d'affichage paramétrable"
            },
            HowToUse = new() {
                "Ouvrez Pilotage → Champs personnalisés",
                "Choisissez l'entité cible (ex: Client)",
                "Définissez le code (ex: client_segment), le label (ex: Segment client), le type (ex: Choix)",
                "Pour Choix : ajoutez les options séparées par | (ex: VIP|Standard|Bronze)",
                "Le champ apparaît dans la fiche de toutes les entités du type cible"
            },
            Tips = new() {
                "Le code n'est pas modifiable après création (changerait les valeurs stockées)",
                "Désactivez un champ obsolète au lieu de le supprimer (préserve l'historique)"
            }
        },
        new HelpEntry
        {
            Title = "Authentification 2FA",
            Category = "Sécurité & Conformité",
            Icon = "🔒",
            Summary = "Active l'authentification à deux facteurs (TOTP) pour votre compte. Compatible Google Authenticator, Authy, Microsoft Authenticator.",
            WhatItDoes = new() {
                "Génère un secret 2FA (RFC 6238)",
                "Affiche un QR code à scanner avec l'app",
                "Vérifie le code à 6 chiffres au login",
                "Codes de récupération à imprimer et conserver"
            },
            Tips = new() {
                "Activez le 2FA avant que vos données comptables soient sensibles",
                "Conservez les codes de récupération hors ligne (papier dans un tiroir)"
            }
        },
        new HelpEntry
        {
            Title = "Loi 25 — Confidentialité",
            Category = "Sécurité & Conformité",
            Icon = "🛡",
            Summary = "Conçu pour répondre aux exigences de la Loi 25 (Québec) : gestion des incidents de confidentialité et registre obligatoire.",
            WhatItDoes = new() {
                "Registre des incidents de confidentialité (perte de données, accès non-autorisé)",
                "Calcule la sévérité (Faible/Modérée/Élevée/Critique)",
                "Suit les actions de containment et notifications CAI/individus",
                "Conserve les preuves pour audit CAI"
            },
            Tips = new() {
                "Tout incident de gravité Modérée ou plus doit être notifié à la CAI dans un délai raisonnable",
                "Conservez ce registre 5 ans minimum"
            }
        },
        new HelpEntry
        {
            Title = "Sauvegardes et restauration",
            Category = "Sécurité & Conformité",
            Icon = "💾",
            Summary = "Copie complète de la base de données de votre entreprise, prise chaque nuit et sur demande, chiffrée et conservée sur le serveur CyreNex pendant 30 jours.",
            WhatItDoes = new() {
                "Sauvegarde automatique chaque nuit vers 01:00 (heure du serveur) quand les services du serveur sont en marche ; sauvegarde manuelle à tout moment (administrateurs)",
                "Contenu : toute la base de données (clients, factures, écritures, paie…), prise avec l'outil officiel PostgreSQL (pg_dump)",
                "Chiffrement AES-256 sur le serveur ; empreinte SHA-256 et signature vérifiées avant tout téléchargement ou restauration",
                "Téléchargement : fichier de base de données PostgreSQL lisible avec les outils PostgreSQL (administrateurs, journalisé)",
                "Restauration : remplace TOUTES les données actuelles par celles de la sauvegarde choisie, après une copie de sécurité automatique de l'état actuel"
            },
            HowToUse = new() {
                "Ouvrez Sauvegardes et restauration, puis « Sauvegarder maintenant » pour une copie immédiate",
                "Pour restaurer : « Restaurer… » sur la ligne voulue, cochez la case de compréhension et tapez le nom légal de l'entreprise",
                "Les utilisateurs sont interrompus 1 à 2 minutes ; la copie de sécurité apparaît ensuite dans l'historique (« Avant restauration »)"
            },
            Tips = new() {
                "Les sauvegardes restent sur le serveur CyreNex : il n'y a pas de copie « nuage » séparée. Téléchargez-en une de temps en temps et rangez-la hors du serveur",
                "Tout ce qui a été saisi après la date de la sauvegarde restaurée est perdu",
                "La restauration se fait depuis le logiciel de bureau, jamais depuis le mobile"
            }
        },
        new HelpEntry
        {
            Title = "Multi-utilisateurs et permissions",
            Category = "Sécurité & Conformité",
            Icon = "👥",
            Summary = "Créez des comptes utilisateurs avec rôles différents (Admin, Comptable, Vendeur, Lecture seule).",
            WhatItDoes = new() {
                "Crée un utilisateur avec courriel et mot de passe initial",
                "Assigne un rôle (Admin, Manager, Employee, Read-Only)",
                "Restreint l'accès aux modules selon le rôle",
                "Force le changement de mot de passe au premier login"
            }
        },
        new HelpEntry
        {
            Title = "Clés API",
            Category = "Sécurité & Conformité",
            Icon = "🔑",
            Summary = "Générez des clés API (ftk_xxx) pour permettre à d'autres applications d'accéder à votre CyreNex.",
            WhatItDoes = new() {
                "Génère une clé hash SHA-256",
                "Plaintext affiché une seule fois (à la création)",
                "Préfixe affiché dans la liste pour identification",
                "Révocation immédiate"
            }
        }
    };
}
