<?xml version="1.0" encoding="utf-8"?>
<!-- Customer report (customers/customer from ReportProvider.CreateCustomerReport) to an Excel
     workbook in SpreadsheetML 2003: one worksheet per customer, named by excel_sheet_name. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns="urn:schemas-microsoft-com:office:spreadsheet"
    xmlns:ss="urn:schemas-microsoft-com:office:spreadsheet">
    <xsl:output method="xml" encoding="utf-8" indent="yes" />

    <xsl:template match="/">
        <xsl:processing-instruction name="mso-application">progid="Excel.Sheet"</xsl:processing-instruction>
        <Workbook>
            <Styles>
                <Style ss:ID="h">
                    <Font ss:Bold="1" />
                </Style>
            </Styles>
            <xsl:apply-templates select="customers/customer" />
        </Workbook>
    </xsl:template>

    <xsl:template match="customer">
        <!-- Excel takes sheet names of up to 31 characters. -->
        <Worksheet ss:Name="{substring(excel_sheet_name, 1, 31)}">
            <Table ss:DefaultColumnWidth="90">
                <Row ss:StyleID="h">
                    <Cell><Data ss:Type="String">Kunde</Data></Cell>
                    <xsl:apply-templates select="name" mode="cell" />
                </Row>
                <xsl:apply-templates select="contactpeople/contactperson | address" />
                <xsl:apply-templates select="properties/property" />
            </Table>
        </Worksheet>
    </xsl:template>

    <xsl:template match="property">
        <Row />
        <Row ss:StyleID="h">
            <Cell><Data ss:Type="String">Objekt</Data></Cell>
            <xsl:apply-templates select="name" mode="cell" />
        </Row>
        <xsl:apply-templates select="contactpeople/contactperson | address | receivers/receiver" />
    </xsl:template>

    <xsl:template match="contactperson">
        <Row>
            <Cell><Data ss:Type="String">Ansprechpartner</Data></Cell>
            <xsl:apply-templates select="name | firstname | phone | fax | email" mode="cell" />
        </Row>
    </xsl:template>

    <!-- An empty address (none entered) gives no row. -->
    <xsl:template match="address[normalize-space()]">
        <Row>
            <Cell><Data ss:Type="String">Adresse</Data></Cell>
            <xsl:apply-templates select="street1 | street2" mode="cell" />
            <Cell><Data ss:Type="String"><xsl:value-of select="normalize-space(concat(zip, ' ', city))" /></Data></Cell>
            <xsl:if test="string(digicode)">
                <Cell><Data ss:Type="String">Digicode</Data></Cell>
                <xsl:apply-templates select="digicode" mode="cell" />
            </xsl:if>
        </Row>
    </xsl:template>

    <xsl:template match="address" />

    <xsl:template match="receiver">
        <Row />
        <Row ss:StyleID="h">
            <Cell><Data ss:Type="String"><xsl:if test="isRfid = 1">Leser</xsl:if><xsl:if test="isRfid != 1">Empfänger</xsl:if></Data></Cell>
            <xsl:apply-templates select="name" mode="cell" />
            <xsl:apply-templates select="relaisA | relaisB | relaisC | relaisD" mode="relais" />
            <xsl:if test="enabled = 0">
                <Cell><Data ss:Type="String">gesperrt</Data></Cell>
            </xsl:if>
        </Row>
        <xsl:if test="transmitters/transmitter">
            <Row ss:StyleID="h">
                <Cell><Data ss:Type="String"><xsl:if test="isRfid = 1">Transponder</xsl:if><xsl:if test="isRfid != 1">Sender</xsl:if></Data></Cell>
                <Cell><Data ss:Type="String">Seriennr.</Data></Cell>
                <Cell><Data ss:Type="String">Seriennr. RFID</Data></Cell>
                <Cell><Data ss:Type="String">Orig.-Seriennr.</Data></Cell>
                <Cell><Data ss:Type="String">IRP</Data></Cell>
                <Cell><Data ss:Type="String">IRP RFID</Data></Cell>
                <Cell><Data ss:Type="String">Taste 1</Data></Cell>
                <Cell><Data ss:Type="String">Taste 2</Data></Cell>
                <Cell><Data ss:Type="String">Taste 3</Data></Cell>
                <Cell><Data ss:Type="String">Taste 4</Data></Cell>
            </Row>
            <xsl:apply-templates select="transmitters/transmitter" />
        </xsl:if>
    </xsl:template>

    <xsl:template match="transmitter">
        <Row>
            <xsl:apply-templates select="name | serialNo | serialNoRfid | originalSerialNo | irp | irpRfid" mode="cell" />
            <xsl:apply-templates select="key1relais | key2relais | key3relais | key4relais" mode="key" />
        </Row>
    </xsl:template>

    <xsl:template match="*" mode="cell">
        <Cell><Data ss:Type="String"><xsl:value-of select="." /></Data></Cell>
    </xsl:template>

    <!-- A relay of the receiver; relaisAEnabled etc. is 0 when it is switched off. -->
    <xsl:template match="*" mode="relais">
        <Cell>
            <Data ss:Type="String">
                <xsl:value-of select="." />
                <xsl:if test="../*[name() = concat(name(current()), 'Enabled')] = 0"> (gesperrt)</xsl:if>
            </Data>
        </Cell>
    </xsl:template>

    <!-- keyNrelais holds the relay as 0..3 (A..D), keyNon true or false; no relay leaves the cell empty. -->
    <xsl:template match="*" mode="key">
        <xsl:variable name="on" select="../*[name() = concat(substring-before(name(current()), 'relais'), 'on')]" />
        <Cell>
            <Data ss:Type="String">
                <xsl:if test="string(.)">
                    <xsl:value-of select="substring('ABCD', . + 1, 1)" />
                    <xsl:if test="$on = 'true'"> An</xsl:if>
                    <xsl:if test="$on = 'false'"> Aus</xsl:if>
                </xsl:if>
            </Data>
        </Cell>
    </xsl:template>
</xsl:stylesheet>
